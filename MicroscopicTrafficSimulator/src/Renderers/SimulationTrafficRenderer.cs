/*
 * Draws the simulation's cars onto a drawing visual, either at their current cells or moved
 * smoothly between their previous and current locations. The smooth mode computes how far the
 * current simulation step has gone from the wall-clock time since `dateTimeOfLastSimStep`, scaled
 * by simulation speed. That timestamp is set by the topology's step event and shifted on resume,
 * speed changes and restarts, so the fraction stays consistent. `CellularTopology` must be set
 * before `AttachEventHandlerFromCellularTopology` or any render call. Simulation events may arrive
 * off the UI thread, so their redraws go through the dispatcher.
 */
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects;
using Microscopic_Traffic_Simulator___Model.SimulationControl;
using Microscopic_Traffic_Simulator___Model.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Microscopic_Traffic_Simulator.Renderers
{
    internal class SimulationTrafficRenderer : VisualCanvasRenderer
    {
        private CellularTopology cellularTopology;
        internal CellularTopology CellularTopology
        {
            set { cellularTopology = value; }
        }


        /// <summary>
        /// Wall-clock moment the current simulation step is treated as having started; the
        /// interpolation fraction is measured from it.
        /// </summary>
        private DateTime dateTimeOfLastSimStep;
        /// <summary>
        /// Set after a single step or a max-speed period, when `dateTimeOfLastSimStep` does not
        /// track real step timing; `Run` at normal speed then realigns it.
        /// </summary>
        private bool wasSingleStepOrMaxSpeed;
        /// <summary>
        /// Moment of the latest pause, used to shift the step start on resume and as "now" for
        /// speed changes while paused.
        /// </summary>
        private DateTime dateTimeOfLastPause;


        internal SimulationTrafficRenderer(DrawingVisual visual) : base(visual)
        {
        }


        /// <summary>
        /// Smooth drawing only while running below max speed; when paused, stopped or at max speed,
        /// cars are drawn at their current cells.
        /// </summary>
        protected override void Render(System.Windows.Point currentMouseLocation)
        {
            if (cellularTopology != null)
            {
                if (cellularTopology.Simulation.SimulationState == SimulationState.SimulationRunning
                    && !cellularTopology.Simulation.IsMaxSimulationSpeed)
                    RenderSimulationTraffic(Rendering.Continuous);
                else
                    RenderSimulationTraffic(Rendering.Single);
            }
        }

        /// <summary>
        /// Requires `cellularTopology` to be set. `RenderOpen` replaces everything previously drawn
        /// on the visual, so each call redraws all cars.
        /// </summary>
        internal void RenderSimulationTraffic(Rendering rendering = Rendering.Single)
        {
            using (DrawingContext dc = visual.RenderOpen())
            {
                /// Protect concurrent access to the car dictionaries of cellularTopology.
                /// There is no danger of deadlock
                /// because the mutex is nowhere taken inside the body of this loop.
                cellularTopology.CarsDictionariesMutex.WaitOne();

                // The pen width is tied to `PixelsPerMeter`, giving a stroke two meters wide on
                // the drawing.
                Pen simulatedCarPen = new Pen(Brushes.Green, 2 * PixelsPerMeter);
                Pen semiAutonomousCarInputGpsDataPen = new Pen(Brushes.LightGreen, 2 * PixelsPerMeter);
                // One timestamp is shared by every car, so all of them use the same interpolation
                // fraction in this frame.
                DateTime dateTimeNow = DateTime.Now;

                foreach (KeyValuePair<Car, Cell> pair in cellularTopology.CarsManager.CellsWithCarInPreviousStep)
                {
                    var car = pair.Key;
                    var previousCell = pair.Value;
                    // Every car in the previous-step dictionary must also be in the current-step
                    // one, or the indexer throws.
                    var currentCell = cellularTopology.CarsManager.CellsWithCarInCurrentStep[car];

                    // `car.Outside` is passed as the number of cells the car has gone past the end
                    // of the topology.
                    DrawCar(rendering, dc, dateTimeNow, car.Outside, car.Length,
                        previousCell.Location, currentCell.Location, currentCell.NormalizedDirectionVector,
                        simulatedCarPen);
                }


                // Only IDs that have both a previous and a current GPS record can be interpolated.
                // The `Where` query is lazy and runs inside the loop below, while the mutex is
                // still held.
                IEnumerable<int> carIdsInPreviousAndCurrentInput = cellularTopology.GpsRecordsManager
                    .CarPreviousGPSInputLocations.Keys.Where(i => cellularTopology.GpsRecordsManager.CarCurrentGPSInputLocations.ContainsKey(i));

                foreach (int i in carIdsInPreviousAndCurrentInput)
                {
                    // GPS-input cars have no cell offset and a fixed length of 4 cells.
                    DrawCar(rendering, dc, dateTimeNow, 0, 4,
                        cellularTopology.GpsRecordsManager.CarPreviousGPSInputLocations[i].Location,
                        cellularTopology.GpsRecordsManager.CarCurrentGPSInputLocations[i].Location,
                        cellularTopology.GpsRecordsManager.CarCurrentGPSInputLocations[i].DirectionNormalizedVector,
                        semiAutonomousCarInputGpsDataPen);
                }

                // A `Mutex` must be released by the same thread that acquired it, so this stays in
                // the same method as `WaitOne`.
                cellularTopology.CarsDictionariesMutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Works out the car's front point and draws the car as a line stretching `carLength` cells
        /// back from it along its direction.
        /// </summary>
        private void DrawCar(Rendering rendering,
            DrawingContext dc, DateTime dateTimeNow, int carOutsideOfTopology, int carLength,
            Point previousLocation, Point currentLocation, Vector carDirectionNormalizedVector, Pen carPen)
        {
            Point pointToDraw;

            if (rendering == Rendering.Continuous)
            {
                // Real time since the step started, multiplied by the speed, gives simulated time.
                // For example, 0.3 s at speed 2 gives 0.6 s.
                TimeSpan timeSpanOfSimStep = (dateTimeNow - dateTimeOfLastSimStep)
                    .Multiply(cellularTopology.Simulation.SimulationSpeed);

                // Fraction of the step interval that has passed. With a 1 s interval, the 0.6 s
                // above gives 0.6.
                double coefficient = (double)timeSpanOfSimStep.Ticks / cellularTopology.Parameters.CellularTopologyParameters.P2_SimulationStepInterval.Ticks;
                // Capped at 1 so a late step leaves cars at their target instead of overshooting
                // it.
                coefficient = Math.Min(coefficient, 1);

                // The target is the current cell location moved forward by `carOutsideOfTopology`
                // cells. A car that has left the topology therefore keeps moving past its last
                // cell. For example, Outside 2 with 7.5 m cells puts the target 15 m ahead.
                pointToDraw = previousLocation +
                    (currentLocation + carDirectionNormalizedVector * carOutsideOfTopology * cellularTopology.Parameters.CellularTopologyParameters.P1_CellLength - previousLocation)
                    * coefficient;
            }
            else if (rendering == Rendering.Single)
            {
                pointToDraw = currentLocation;
            }
            else throw new ApplicationException("Not all of rendering types are implemented.");

            // Skips cars whose drawn point lies more than one car length beyond the
            // previous-to-current distance. Example: previous to current is 10 m and the car is 2
            // cells of 7.5 m (15 m). A point 30 m out exceeds 10 m by 20 m, so it is not drawn. In
            // single mode the difference is 0, so the car is always drawn.
            Vector v = pointToDraw - previousLocation;
            if (v.Length - (currentLocation - previousLocation).Length <= carLength * cellularTopology.Parameters.CellularTopologyParameters.P1_CellLength)
                dc.DrawLine(carPen, TransformRealWorldPoint(pointToDraw - carLength * cellularTopology.Parameters.CellularTopologyParameters.P1_CellLength * carDirectionNormalizedVector), TransformRealWorldPoint(pointToDraw));
        }


        /// <summary>
        /// Can be raised off the UI thread, so rendering is marshalled to the dispatcher. The pause
        /// time is recorded first. The commands are asked again whether they can run, since a
        /// pause by an alarm comes from no click.
        /// </summary>
        private void simulation_SimulationPaused(object sender, System.EventArgs e)
        {
            PauseApplied();
            // `Invoke` blocks the raising thread until the redraw and requery have run on the UI
            // thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                RenderSimulationTraffic(Rendering.Single);
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }, System.Windows.Threading.DispatcherPriority.Render);
        }


        private void PauseApplied()
        {
            dateTimeOfLastPause = DateTime.Now;
        }

        /// <summary>
        /// Moves the step start forward by the pause length, so the fraction resumes where it
        /// froze. Example: the step started at 0.0 s, the pause began at 0.4 s and ended at 5.4 s.
        /// The start becomes 5.0 s, so 0.4 s has again elapsed.
        /// </summary>
        private void PauseReleased()
        {
            dateTimeOfLastSimStep += DateTime.Now - dateTimeOfLastPause;
        }


        /// <summary>
        /// `rate` is new speed over old speed, always above 1 here; nothing changes while stopped.
        /// </summary>
        internal void SimulationFaster(double rate)
        {
            if (cellularTopology.Simulation.SimulationState != SimulationState.SimulationStopped)
            {
                // While paused, the frozen pause moment serves as "now", so time spent paused is
                // not rescaled.
                DateTime dateTimeNow = GetCurrentDateTime();
                // Shrinks the elapsed time by the rate so that elapsed times the new speed stays
                // the same. For example, 2 s at speed 1 becomes 1 s at speed 2.
                dateTimeOfLastSimStep = dateTimeNow -
                        ((dateTimeNow - dateTimeOfLastSimStep).Divide(rate));
            }
        }

        /// <summary>
        /// Mirror of `SimulationFaster` with `rate` as old over new: elapsed time is stretched, so
        /// 1 s at speed 2 becomes 2 s at speed 1.
        /// </summary>
        internal void SimulationSlower(double rate)
        {
            if (cellularTopology.Simulation.SimulationState != SimulationState.SimulationStopped)
            {
                DateTime dateTimeNow = GetCurrentDateTime();
                dateTimeOfLastSimStep = dateTimeNow -
                        ((dateTimeNow - dateTimeOfLastSimStep).Multiply(rate));
            }
        }

        /// <summary>
        /// Throws for any state other than running or paused; both callers exclude the stopped
        /// state beforehand.
        /// </summary>
        private DateTime GetCurrentDateTime()
        {
            if (cellularTopology.Simulation.SimulationState == SimulationState.SimulationRunning)
                return DateTime.Now;
            else if (cellularTopology.Simulation.SimulationState == SimulationState.SimulationPaused)
                return dateTimeOfLastPause;
            else
                throw new ApplicationException("Simulation speed increased when simulation is not running");
        }


        /// <summary>
        /// Resume handling runs first, so a realignment below is based on the shifted step start.
        /// </summary>
        internal void Run()
        {
            if (cellularTopology.Simulation.SimulationState == SimulationState.SimulationPaused)
                PauseReleased();

            if (cellularTopology.Simulation.IsMaxSimulationSpeed)
                wasSingleStepOrMaxSpeed = true;
            else if (wasSingleStepOrMaxSpeed)
                AdjustLastSimulationStepTime();
            wasSingleStepOrMaxSpeed = false;
        }

        /// <summary>
        /// Puts the step start one full interval back, so at speed 1 or above the fraction is
        /// capped at 1. Cars then show at their current cells until the next step event.
        /// </summary>
        private void AdjustLastSimulationStepTime()
        {
            dateTimeOfLastSimStep = DateTime.Now - cellularTopology.Parameters.CellularTopologyParameters.P2_SimulationStepInterval;
        }


        /// <summary>
        /// Marks that the step timing is stale, so the next `Run` realigns it.
        /// </summary>
        internal void StepForward()
        {
            wasSingleStepOrMaxSpeed = true;
        }


        internal void Stop()
        {
            RenderSimulationTraffic(Rendering.Single);
        }


        /// <summary>
        /// Below max speed the frozen frame is drawn at the interpolated position of this instant,
        /// before the pause time is recorded.
        /// </summary>
        internal void Pause()
        {
            if (cellularTopology.Simulation.IsMaxSimulationSpeed)
                RenderSimulationTraffic();
            else
                RenderSimulationTraffic(Rendering.Continuous);
            PauseApplied();

            if (cellularTopology.Simulation.IsMaxSimulationSpeed)
                wasSingleStepOrMaxSpeed = true;
        }


        /// <summary>
        /// Unsubscribes all five handlers so the old simulation stops driving this renderer; the
        /// empty `RenderOpen` clears the visual.
        /// </summary>
        internal void DetachEventHandlerFromCellularTopology()
        {
            if (cellularTopology != null)
            {
                cellularTopology.Simulation.SimulationPaused -= this.simulation_SimulationPaused;
                cellularTopology.Simulation.SingleSimulationActionPerformed -= this.Simulation_SingleSimulationActionPerformed;
                cellularTopology.Simulation.SimulationSpeedChanged -= this.Simulation_SimulationSpeedChanged;
                cellularTopology.Simulation.IsMaxSimulationSpeedChange -= this.Simulation_IsMaxSimulationSpeedChange;
                cellularTopology.NextTransitionFunctionStarted -= this.cellularTopology_NextTransitionFunctionStarted;

                using (DrawingContext dc = visual.RenderOpen()) { }
            }
        }

        /// <summary>
        /// Needs `cellularTopology` set first; calling it twice without detaching subscribes every
        /// handler twice.
        /// </summary>
        internal void AttachEventHandlerFromCellularTopology()
        {
            cellularTopology.Simulation.SimulationPaused += this.simulation_SimulationPaused;
            cellularTopology.Simulation.SingleSimulationActionPerformed += this.Simulation_SingleSimulationActionPerformed;
            cellularTopology.Simulation.SimulationSpeedChanged += this.Simulation_SimulationSpeedChanged;
            cellularTopology.Simulation.IsMaxSimulationSpeedChange += this.Simulation_IsMaxSimulationSpeedChange;
            cellularTopology.NextTransitionFunctionStarted += this.cellularTopology_NextTransitionFunctionStarted;
        }

        private void cellularTopology_NextTransitionFunctionStarted(object sender, DateTimeEventArgs e)
        {
            // The topology supplies the moment the new step began, which restarts the
            // interpolation at fraction 0.
            dateTimeOfLastSimStep = e.DateTime;
        }

        private void Simulation_IsMaxSimulationSpeedChange(object sender, EventArgs e)
        {
            // Changes only matter while running; otherwise `Run` and `Pause` set the flag.
            if (this.cellularTopology.Simulation.SimulationState == SimulationState.SimulationRunning)
            {
                if (this.cellularTopology.Simulation.IsMaxSimulationSpeed)
                    wasSingleStepOrMaxSpeed = true;
                else
                    wasSingleStepOrMaxSpeed = false;
            }
        }

        private void Simulation_SimulationSpeedChanged(object sender, SimulationSpeedChangeEventArgs e)
        {
            // Example: going from 1 to 4 calls `SimulationFaster(4)`; equal speeds change nothing.
            if (e.OldSimulationSpeed < e.NewSimulationSpeed)
                this.SimulationFaster(e.NewSimulationSpeed / e.OldSimulationSpeed);
            else if (e.OldSimulationSpeed > e.NewSimulationSpeed)
                this.SimulationSlower(e.OldSimulationSpeed / e.NewSimulationSpeed);
        }

        private void Simulation_SingleSimulationActionPerformed(object sender, EventArgs e)
        {
            // A single action may be reported off the UI thread, so the redraw runs on the
            // dispatcher.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                RenderSimulationTraffic(Rendering.Single);
            }, System.Windows.Threading.DispatcherPriority.Render);
        }
    }
}
