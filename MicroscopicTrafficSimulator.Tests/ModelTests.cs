/*
 * Tests the simulation model directly. TestModel turns lanes into cellular topologies, and each
 * test either steps them one at a time or lets them run on after Run returns. The tests check car
 * positions, step counts, model times and the record files. The constructor puts each test in a
 * fresh working directory. TestModel writes gpsin.txt and sensorin.txt there, and the tests read
 * gpsout.txt and sensorout.txt back after Stop. DriveCarsAlong holds the car-movement checks
 * shared by the straight and Bezier lane tests. The other tests cover alarms, speed pacing, seeds,
 * GPS replay, sensors and saving and loading files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows;
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects;
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.GeneralParameters;
using Microscopic_Traffic_Simulator___Model.GeometricObjects;
using Microscopic_Traffic_Simulator___Model.GeometricObjects.Lanes;
using Microscopic_Traffic_Simulator___Model.SimulationControl;
using Xunit;

namespace MicroscopicTrafficSimulator.Tests
{
    /// <summary>
    /// Shares a collection with ViewModelTests, so xUnit never runs the two classes at once while
    /// either changes the process-wide current directory.
    /// </summary>
    [Collection(WorkingDirectoryCollection.Name)]
    public class ModelTests
    {
        public ModelTests()
        {
            // xUnit makes a new instance for every test, so each test gets its own directory and
            // cannot read record files that an earlier test wrote.
            TestModel.EnterNewWorkingDirectory();
        }

        /// <summary>
        /// Steps a topology of the one lane and checks that cars come out of its generator, only
        /// move forward over the lane's points, never pass the car ahead and leave at the lane end.
        /// </summary>
        static void DriveCarsAlong(Lane lane)
        {
            // Points one cell length (the default P1 of 1.0) apart. Every car's cell location must
            // equal one of them, so the index in this list measures how far a car has gone along
            // the lane.
            var lanePoints = lane.LanePoints(1.0).ToList();
            var cellularTopology = TestModel.Build(TestModel.DefaultParameters(), lane);
            // Cars in the order they first appeared, which is the order the generator put them
            // out.
            var carsInOrderOfComing = new List<Car>();
            // Each car still on the lane, mapped to the lane point index it had in the previous
            // step.
            var lastPointIndex = new Dictionary<Car, int>();
            var carsThatLeft = new List<Car>();

            // 250 one-second steps leave time for at least ten cars to come and five to leave, as
            // the asserts at the end require.
            for (int step = 0; step < 250; step++)
            {
                cellularTopology.StepForward(step);
                var cells = cellularTopology.CarsManager.CellsWithCarInCurrentStep;
                // A tracked car that is missing from this step's cells has left. ToList copies the
                // keys so the dictionary can be changed inside the loop. The car's last index must
                // be the final lane point, so cars may leave only at the lane end.
                foreach (Car car in lastPointIndex.Keys.Where(car => !cells.ContainsKey(car)).ToList())
                {
                    Assert.Equal(lanePoints.Count - 1, lastPointIndex[car]);
                    carsThatLeft.Add(car);
                    lastPointIndex.Remove(car);
                }
                foreach (var carAndCell in cells)
                {
                    // Matches within 1e-6 rather than by exact equality, so floating-point error
                    // in a cell location does not count as a car off the lane.
                    int pointIndex = lanePoints.FindIndex(point => (point - carAndCell.Value.Location).Length < 1e-6);
                    Assert.True(pointIndex >= 0, "a car stands off the lane's points");
                    // An untracked car is new. DoesNotContain fails if a car that already left
                    // shows up again.
                    if (!lastPointIndex.ContainsKey(carAndCell.Key))
                    {
                        Assert.DoesNotContain(carAndCell.Key, carsInOrderOfComing);
                        carsInOrderOfComing.Add(carAndCell.Key);
                    }
                    else
                        Assert.True(pointIndex >= lastPointIndex[carAndCell.Key], "a car moved back");
                    // A car that stays on the same point for a step passes the check, so standing
                    // still is allowed.
                    lastPointIndex[carAndCell.Key] = pointIndex;
                }
                // Only cars whose Outside is 0 are compared, kept in order of coming. Every
                // earlier car must be strictly ahead, which rules out both passing and two cars on
                // one point.
                var carsOnLane = carsInOrderOfComing.Where(car => lastPointIndex.ContainsKey(car) && car.Outside == 0).ToList();
                for (int i = 1; i < carsOnLane.Count; i++)
                    Assert.True(lastPointIndex[carsOnLane[i - 1]] > lastPointIndex[carsOnLane[i]], "a car passed the car ahead");
            }

            Assert.True(carsInOrderOfComing.Count >= 10);
            Assert.True(carsThatLeft.Count >= 5);
            // Cars leave in the order they came: the leaving list must equal the first cars of the
            // arrival list.
            Assert.Equal(carsInOrderOfComing.Take(carsThatLeft.Count), carsThatLeft);
        }

        [Fact]
        public void Cars_come_out_of_a_generator_and_go_along_a_straight_lane_in_order_until_they_leave()
        {
            // A horizontal lane 120 long that starts away from the origin.
            DriveCarsAlong(new StraightLane(new Point(10, 20), new Point(130, 20)));
        }

        [Fact]
        public void Cars_go_along_a_Bezier_lane_whose_points_are_one_cell_length_apart_along_the_curve()
        {
            var lane = new BezierLane(new Point(0, 0), new Point(40, 80), new Point(80, -80), new Point(120, 0));
            var lanePoints = lane.LanePoints(1.0).ToList();

            // The first point is exactly the start, but the last only has to come within one cell
            // of the end point.
            Assert.Equal(new Point(0, 0), lanePoints[0]);
            Assert.True((lanePoints.Last() - new Point(120, 0)).Length < 1);
            // Every gap lies between 0.98 and 1.0, so the spacing follows distance along the
            // curve.
            for (int i = 1; i < lanePoints.Count; i++)
                Assert.InRange((lanePoints[i] - lanePoints[i - 1]).Length, 0.98, 1.0 + 1e-9);
            // The curve bends out to y of about 23, so it is longer than the straight line.
            Assert.InRange(lanePoints.Max(point => point.Y), 22, 24);
            // More than 130 points over a span of 120 between the end points shows that the
            // spacing is measured along the bend.
            Assert.True(lanePoints.Count > 130);

            // Runs the same car checks on the curved lane.
            DriveCarsAlong(lane);
        }

        [Fact]
        public void StepForward_counts_steps_and_Stop_resets_the_run_and_writes_the_records()
        {
            var cellularTopology = TestModel.Build(TestModel.DefaultParameters(),
                new StraightLane(new Point(0, 0), new Point(150, 0)));

            // Seven steps, with 3 passed as the seed argument on every call.
            for (int i = 0; i < 7; i++)
                cellularTopology.StepForward(3);

            Assert.Equal(7ul, cellularTopology.SimulationSteps);
            // The first step is at 0 s and steps are 1 s apart, so seven steps end at a model time
            // of 6 s.
            Assert.Equal(TimeSpan.FromSeconds(6), cellularTopology.Simulation.CurrentModelTime);
            // StepForward leaves the simulation paused, not running.
            Assert.Equal(SimulationState.SimulationPaused, cellularTopology.Simulation.SimulationState);
            Assert.Single(cellularTopology.CarsManager.CellsWithCarInCurrentStep);

            // Stop resets the steps, model time and cars, and writes the GPS and sensor records
            // out.
            cellularTopology.Stop();

            Assert.Equal(0ul, cellularTopology.SimulationSteps);
            Assert.Equal(TimeSpan.Zero, cellularTopology.Simulation.CurrentModelTime);
            Assert.Equal(SimulationState.SimulationStopped, cellularTopology.Simulation.SimulationState);
            Assert.Empty(cellularTopology.CarsManager.CellsWithCarInCurrentStep);
            // The generator acts before the step due at the same time, so the first car is
            // recorded after the step at 5 s.
            var gpsOutput = File.ReadAllLines("gpsout.txt");
            // Each line follows the gpsin.txt layout of location, direction, time and car id. The
            // car is at x 0 or 1, heading along +x, and the lines are stamped 6 s and 7 s for the
            // steps at 5 s and 6 s.
            Assert.Equal(2, gpsOutput.Length);
            Assert.Matches(@"^[01],0 1,0 00:00:06 -?\d+$", gpsOutput[0]);
            Assert.Matches(@"^\d,0 1,0 00:00:07 -?\d+$", gpsOutput[1]);
            // There was no sensor input, so the sensor file exists but is empty.
            Assert.Equal(string.Empty, File.ReadAllText("sensorout.txt"));

            // A new run starts from the beginning, and its records do not overwrite the first.
            cellularTopology.StepForward(3);
            // After Stop, the first step is step 1 again, at 0 s.
            Assert.Equal(1ul, cellularTopology.SimulationSteps);
            Assert.Equal(TimeSpan.Zero, cellularTopology.Simulation.CurrentModelTime);
            cellularTopology.Stop();
            Assert.Equal(gpsOutput, File.ReadAllLines("gpsout.txt"));
            // The second run's records go to gpsout_1.txt.
            Assert.True(File.Exists("gpsout_1.txt"));

            // Directions are unit vectors whatever the cell length.
            var parameters = TestModel.DefaultParameters();
            // Cells two long on a vertical lane that runs along +y.
            parameters.CellularTopologyParameters.P1_CellLength = 2;
            cellularTopology = TestModel.Build(parameters, new StraightLane(new Point(0, 0), new Point(0, 150)));
            for (int i = 0; i < 7; i++)
                cellularTopology.StepForward(3);
            // The direction stays (0, 1) even though each cell is two long.
            Assert.Equal(new Vector(0, 1), cellularTopology.CarsManager.CellsWithCarInCurrentStep.Values.Single().NormalizedDirectionVector);
        }

        [Fact]
        public void Run_pauses_at_the_step_alarm_and_at_the_time_alarm_and_goes_on_past_them()
        {
            var cellularTopology = TestModel.Build(TestModel.DefaultParameters(),
                new StraightLane(new Point(0, 0), new Point(150, 0)));
            var simulation = cellularTopology.Simulation;
            // Set by the SimulationPaused event; each WaitOne uses up one pause, so the test waits
            // for the two alarms in turn while the run goes on after Run returns.
            var paused = new AutoResetEvent(false);
            simulation.SimulationPaused += (sender, e) => paused.Set();
            // Max speed lets the run go on without being paced by SimulationSpeed, which keeps the
            // waits short.
            simulation.IsMaxSimulationSpeed = true;

            cellularTopology.SimulationStepsToPause = 5;
            cellularTopology.Run();
            Assert.True(paused.WaitOne(TimeSpan.FromSeconds(20)));
            Assert.Equal(SimulationState.SimulationPaused, simulation.SimulationState);
            // The step alarm paused the run when SimulationSteps reached 5.
            Assert.Equal(5ul, cellularTopology.SimulationSteps);

            // With the step at 8 s as the ninth, the run stops at exactly 8.5 s, between two
            // steps.
            simulation.ModelTimeToPause = TimeSpan.FromSeconds(8.5);
            cellularTopology.Run();
            Assert.True(paused.WaitOne(TimeSpan.FromSeconds(20)));
            // The step alarm went back to ulong.MaxValue after it fired, so it did not stop this
            // run at step 5 again.
            Assert.Equal(ulong.MaxValue, cellularTopology.SimulationStepsToPause);
            Assert.Equal(TimeSpan.FromSeconds(8.5), simulation.CurrentModelTime);
            Assert.Equal(9ul, cellularTopology.SimulationSteps);

            cellularTopology.Run();
            // The time alarm is back at TimeSpan.MaxValue, so nothing pauses this run.
            Assert.Equal(TimeSpan.MaxValue, simulation.ModelTimeToPause);
            // WaitFor checks every 5 ms and fails the test after 20 s.
            TestModel.WaitFor(() => cellularTopology.SimulationSteps > 20);
            cellularTopology.Stop();
            ulong stepsAfterStop = cellularTopology.SimulationSteps;
            Thread.Sleep(50);
            // The count is 0 both right after Stop and 50 ms later, so no step of the run lands
            // after Stop returns.
            Assert.Equal(0ul, stepsAfterStop);
            Assert.Equal(0ul, cellularTopology.SimulationSteps);
        }

        [Fact]
        public void Run_keeps_pace_with_the_simulation_speed_and_Pause_ends_it_at_once()
        {
            var cellularTopology = TestModel.Build(TestModel.DefaultParameters(),
                new StraightLane(new Point(0, 0), new Point(150, 0)));
            var simulation = cellularTopology.Simulation;
            // At 20 times real time with 1 s steps, ten model seconds take 0.5 s of wall-clock
            // time; the 0.45 s bound leaves room for timer slack.
            simulation.SimulationSpeed = 20;
            simulation.ModelTimeToPause = TimeSpan.FromSeconds(10);

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            cellularTopology.Run();
            // Run returns at once, with the simulation still running.
            Assert.Equal(SimulationState.SimulationRunning, simulation.SimulationState);
            TestModel.WaitFor(() => simulation.SimulationState == SimulationState.SimulationPaused);
            Assert.True(stopwatch.Elapsed >= TimeSpan.FromSeconds(0.45), "ran faster than 20 times real time");
            // Eleven steps, those from 0 s to 10 s; the alarm falls exactly on a step.
            Assert.Equal(11ul, cellularTopology.SimulationSteps);

            // At this speed the next step is 1000 s of wall-clock time away.
            simulation.SimulationSpeed = 0.001;
            cellularTopology.Run();
            // Pause takes effect at once, even though the run is waiting for a step that is far
            // off.
            cellularTopology.Pause();
            Assert.Equal(SimulationState.SimulationPaused, simulation.SimulationState);
            simulation.IsMaxSimulationSpeed = true;
            Thread.Sleep(100);
            // Turning on max speed while paused does not start the run again, so the count stays
            // at 11.
            Assert.Equal(11ul, cellularTopology.SimulationSteps);

            // Paused, a step goes on from where the run stopped.
            cellularTopology.StepForward();
            Assert.Equal(12ul, cellularTopology.SimulationSteps);
            // Step 12 comes at 11 s, one interval after the last step at 10 s.
            Assert.Equal(TimeSpan.FromSeconds(11), simulation.CurrentModelTime);
        }

        [Fact]
        public void The_same_seed_gives_the_same_run()
        {
            // Two lanes, each with a generator, so every step has more random outcomes that could
            // differ between seeds.
            var cellularTopology = TestModel.Build(TestModel.DefaultParameters(),
                new StraightLane(new Point(0, 0), new Point(100, 0)), new StraightLane(new Point(0, 10), new Point(100, 30)));
            // Each run turns every step's car locations into a string and ends with Stop, so the
            // next run starts again from step 1 with its own seed.
            Func<int?, List<string>> run = seed =>
            {
                var steps = new List<string>();
                for (int i = 0; i < 80; i++)
                {
                    cellularTopology.StepForward(seed);
                    steps.Add(string.Join(";", cellularTopology.CarsManager.CellsWithCarInCurrentStep.Values.Select(cell => cell.Location)));
                }
                cellularTopology.Stop();
                return steps;
            };

            // null leaves the choice of seed to the simulation, and UsedSeed then reports it.
            var firstRun = run(null);
            int usedSeed = cellularTopology.Simulation.UsedSeed;
            var secondRun = run(usedSeed);
            var otherSeedRun = run(usedSeed + 1);

            Assert.Equal(firstRun, secondRun);
            Assert.NotEqual(firstRun, otherSeedRun);
            // UsedSeed follows the seed of the latest run.
            Assert.Equal(usedSeed + 1, cellularTopology.Simulation.UsedSeed);
        }

        [Fact]
        public void GPS_input_records_are_replayed_a_step_at_a_time()
        {
            // Each line holds a location, a direction, a time and a car id. Car 7 has a record
            // every second from 0 s to 4 s, car 6 only at 0 s, and car 8 only at 2 s.
            TestModel.EnterNewWorkingDirectory(
                "1,2 1,0 00:00:00 7\n" +
                "5,5 1,0 00:00:00 6\n" +
                "2,2 1,0 00:00:01 7\n" +
                "3,2 0,1 00:00:02 7\n" +
                "9,9 1,0 00:00:02 8\n" +
                "4,2 0,1 00:00:03 7\n" +
                "5,2 0,1 00:00:04 7\n");
            var cellularTopology = TestModel.Build(TestModel.DefaultParameters(), new StraightLane(new Point(0, 0), new Point(50, 0)));
            var gpsRecordsManager = cellularTopology.GpsRecordsManager;

            cellularTopology.StepForward();
            Assert.Equal(new Point(1, 2), gpsRecordsManager.CarPreviousGPSInputLocations[7].Location);
            // The first step takes the records at 0 s as previous and those at 1 s as current.
            Assert.Equal(new Point(2, 2), gpsRecordsManager.CarCurrentGPSInputLocations[7].Location);

            cellularTopology.StepForward();
            Assert.Equal(new Point(2, 2), gpsRecordsManager.CarPreviousGPSInputLocations[7].Location);
            Assert.Equal(new Point(3, 2), gpsRecordsManager.CarCurrentGPSInputLocations[7].Location);
            Assert.Equal(new Vector(0, 1), gpsRecordsManager.CarCurrentGPSInputLocations[7].DirectionNormalizedVector);
            // Each later step moves current into previous and reads the next second's records,
            // including each record's own direction.
            Assert.Equal(new Point(9, 9), gpsRecordsManager.CarCurrentGPSInputLocations[8].Location);
            // Cars missing from the step's records are gone, even when the last records of them
            // are two steps old.
            Assert.Equal(new[] { 7, 8 }, gpsRecordsManager.CarCurrentGPSInputLocations.Keys.OrderBy(car => car));
            cellularTopology.StepForward();
            cellularTopology.StepForward();
            // After the steps that read 3 s and 4 s only car 7 is left, because car 8's only
            // record is at 2 s.
            Assert.Equal(new[] { 7 }, gpsRecordsManager.CarCurrentGPSInputLocations.Keys);

            // With the records used up, the replay ends.
            cellularTopology.StepForward();
            // There are no records at 5 s.
            Assert.Empty(gpsRecordsManager.CarCurrentGPSInputLocations);

            // Stop makes the next run replay the records from the start.
            cellularTopology.Stop();
            cellularTopology.StepForward();
            // The first step after Stop again makes the records at 1 s current.
            Assert.Equal(new Point(2, 2), gpsRecordsManager.CarCurrentGPSInputLocations[7].Location);
        }

        [Fact]
        public void A_sensor_brings_cars_in_at_its_cell_and_records_the_speeds_of_the_cars_that_pass_it()
        {
            // Speeds are read as they are written, whatever the number format of the machine.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // sk-SK writes decimals with a comma, while the sensor files use a point.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("sk-SK");
            try
            {
                BringCarsInAndRecordThem();
            }
            finally
            {
                // Put back even when an assert throws, so later code on this thread gets the
                // culture it had before.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        static void BringCarsInAndRecordThem()
        {
            // Two tickets, each a time and a speed, both due at 2 s.
            TestModel.EnterNewWorkingDirectory(sensorInput: "00:00:02 3.6\n00:00:02 7.2\n");
            var parameters = TestModel.DefaultParameters();
            // Every car accelerates to 1 and slows back down from 2, so it moves one cell a step.
            parameters.TransitionFunctionParameters.P5_LowSpeedDecProbability = 1;
            parameters.TransitionFunctionParameters.P7_AccelerationProbability = 1;
            var cellularTopology = TestModel.Build(parameters, new StraightLane(new Point(0, 0), new Point(150, 0)));
            var cells = cellularTopology.CarsManager;

            cellularTopology.StepForward();
            cellularTopology.StepForward();
            Assert.Empty(cells.CellsWithCarInCurrentStep);
            cellularTopology.StepForward();
            // There is no car after the steps at 0 s and 1 s; the step at 2 s brings the first
            // ticket's car in at x 101.
            Assert.Equal(new[] { new Point(101, 0) }, cells.CellsWithCarInCurrentStep.Values.Select(cell => cell.Location));
            // The second ticket waits until the first car, four cells long, has left the sensor's
            // cell, and then stays there behind it. The lane start's first car came at 5 s.
            for (int i = 0; i < 4; i++)
                cellularTopology.StepForward();
            // After the steps from 3 s to 6 s, the first sensor car has gone four cells to 105 and
            // the second ticket's car is at 100. The generator's car from 5 s has gone from cell 1
            // to 2.
            Assert.Equal(new[] { 2.0, 100, 105 }, cells.CellsWithCarInCurrentStep.Values.Select(cell => cell.Location.X).OrderBy(x => x));

            // 106 more steps bring the run to 112 s, past the later recording at 108 s.
            for (int i = 0; i < 106; i++)
                cellularTopology.StepForward();
            // Stop writes sensorout.txt. 5 s + 98 = 103 s and 10 s + 98 = 108 s, each at 3.6, the
            // value for one cell a step. The cars brought in at the sensor are not recorded.
            cellularTopology.Stop();

            // The cars from the lane start came to cell 1 at 5 s and 10 s, and are recorded when
            // they reach the cell before the sensor's, 98 steps later.
            Assert.Equal(new[] { "00:01:43 3.6", "00:01:48 3.6" }, File.ReadAllLines("sensorout.txt"));

            // Cars that always speed up and never slow down move several cells a step, and are
            // recorded as they pass the cell before the sensor's.
            TestModel.EnterNewWorkingDirectory();
            // The fresh directory has empty sensor input, so only the generator's cars run, and
            // with P7 still 1 they speed up every step.
            parameters.TransitionFunctionParameters.P5_LowSpeedDecProbability = 0;
            parameters.TransitionFunctionParameters.P8_HighSpeedDecProbability = 0;
            cellularTopology = TestModel.Build(parameters, new StraightLane(new Point(0, 0), new Point(150, 0)));
            for (int i = 0; i < 25; i++)
                cellularTopology.StepForward();
            cellularTopology.Stop();
            // The two lines are 5 s apart, like the arrivals at 5 s and 10 s. Their speed, 50.4,
            // is fourteen times the 3.6 of one cell a step.
            Assert.Equal(new[] { "00:00:18 50.4", "00:00:23 50.4" }, File.ReadAllLines("sensorout.txt"));
        }

        [Fact]
        public void A_topology_and_parameters_come_back_from_a_file()
        {
            var geometricTopology = TestModel.TopologyWithGenerators(new StraightLane(new Point(1, 2), new Point(3, 4)),
                new BezierLane(new Point(0, 0), new Point(1, 5), new Point(4, 5), new Point(6, 0)));
            var parameters = TestModel.DefaultParameters();
            // A value other than the default, so the round trip shows that changed parameters are
            // kept.
            parameters.TransitionFunctionParameters.P9_DecRateWhenLeadingAcc = 2.5;
            // A cellular topology built on the topology listens to its generators.
            var cellularTopology = new CellularTopology(geometricTopology, parameters);

            // Both objects go to files in the test's working directory and are read back from
            // them.
            geometricTopology.Serialize("topology.bin");
            parameters.Serialize("parameters.bin");
            var loadedTopology = GeometricTopology.Deserialize("topology.bin");
            var loadedParameters = Parameters.Deserialize("parameters.bin");

            // Lane order, node locations, the generator flag, the Bezier type and control point,
            // and the computed lane points all come back.
            Assert.Equal(2, loadedTopology.Lanes.Count);
            Assert.Equal(new Point(3, 4), loadedTopology.Lanes[0].EndNode.Location);
            Assert.True(loadedTopology.Lanes[0].StartNode.ContainsGenerator);
            var bezierLane = Assert.IsType<BezierLane>(loadedTopology.Lanes[1]);
            Assert.Equal(new Point(4, 5), bezierLane.SecondControlLocation);
            Assert.Equal(geometricTopology.Lanes[1].LanePoints(0.5), bezierLane.LanePoints(0.5));
            Assert.Equal(2.5, loadedParameters.TransitionFunctionParameters.P9_DecRateWhenLeadingAcc);
            // Parameters the test did not change come back with their default values.
            Assert.Equal(15, loadedParameters.TransitionFunctionParameters.P6_DecProbabilitySpeedBound);
            Assert.Equal(TimeSpan.FromSeconds(1), loadedParameters.CellularTopologyParameters.P2_SimulationStepInterval);

            // A file of objects of other types is refused.
            using (var stream = File.Create("other.bin"))
                new BinaryFormatter().Serialize(stream, new System.Collections.ArrayList { "not a topology" });
            // A file holding an object of another type makes both loaders throw
            // SerializationException.
            Assert.Throws<SerializationException>(() => GeometricTopology.Deserialize("other.bin"));
            Assert.Throws<SerializationException>(() => Parameters.Deserialize("other.bin"));

            // The loaded topology runs.
            var loadedCellularTopology = new CellularTopology(loadedTopology, loadedParameters);
            for (int i = 0; i < 7; i++)
                loadedCellularTopology.StepForward();
            // As in the tests above, each generator's first car is out by the seventh step, so
            // both lanes carry one car.
            Assert.Equal(2, loadedCellularTopology.CarsManager.CellsWithCarInCurrentStep.Count);
        }
    }
}
