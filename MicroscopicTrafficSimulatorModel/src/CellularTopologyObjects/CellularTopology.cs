/*
 * Couples a cellular traffic model to a discrete-event Simulation. The constructor builds the cell
 * topology from a geometric topology, then registers this object, each lane-start generator and
 * each sensor as event generators of a single Simulation. On every scheduled step, PerformAction
 * runs the transition function while holding a mutex that is shared with readers of the car
 * dictionaries, then does the remaining bookkeeping outside the lock and counts the step. Run and
 * StepForward prepare generators and GPS records only when the simulation is stopped, while Stop
 * resets the counters, clears the cars and finalizes generator and GPS output.
 */
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.GeneralParameters;
using Microscopic_Traffic_Simulator___Model.GeometricObjects;
using Microscopic_Traffic_Simulator___Model.GeometricObjects.Lanes;
using Microscopic_Traffic_Simulator___Model.GeometricObjects.Nodes;
using Microscopic_Traffic_Simulator___Model.SimulationControl;
using Microscopic_Traffic_Simulator___Model.TrafficObjects;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects
{
    public class CellularTopology : ISimulationEventsGenerator, IDisposable
    {
        /// <summary>
        /// Value reported through Priority to the Simulation for this event generator.
        /// </summary>
        private const int CellularTopologySimulationPriority = 1;

        private CarsManager carsManager = new CarsManager();

        private GeneratorsManager generatorsManager;

        private GpsRecordsManager gpsRecordsManager;

        private Simulation simulation;
        public CarsManager CarsManager { get { return carsManager; } }
        public GeneratorsManager GeneratorsManager { get { return generatorsManager; } }

        public GpsRecordsManager GpsRecordsManager { get { return gpsRecordsManager; } }

        public Simulation Simulation { get { return simulation; } }

        /// <summary>
        /// Makes GetTimeToNextAction return zero exactly once, so the first transition happens at
        /// the start time. Stop and InitializeSimulation clear it again.
        /// </summary>
        private bool firstSimulationStepPerformed;

        /// <summary>
        /// Held while the car dictionaries are swapped and transitioned. It is exposed so other
        /// code can hold it while reading cars mid-step.
        /// </summary>
        private Mutex carsDictionariesMutex = new Mutex();
        public Mutex CarsDictionariesMutex { get { return carsDictionariesMutex; } }

        private ulong simulationSteps;
        public ulong SimulationSteps { get { return simulationSteps; } }

        /// <summary>
        /// ulong.MaxValue means there is no step limit. If it is set to 10, then after the tenth
        /// PerformAction simulationSteps is 10, the limit is reached and IsPauseScheduled becomes
        /// true.
        /// </summary>
        private ulong simulationStepsToPause = ulong.MaxValue;
        public ulong SimulationStepsToPause
        {
            get { return simulationStepsToPause; }
            set { simulationStepsToPause = value; }
        }

        private bool IsSimulationStepsToPauseReached { get { return simulationSteps >= simulationStepsToPause; } }

        public event EventHandler SimulationStepsChanged;

        public event EventHandler<DateTimeEventArgs> NextTransitionFunctionStarted;

        public int Priority { get { return CellularTopologySimulationPriority; } }

        public bool IsPauseScheduled { get { return IsSimulationStepsToPauseReached; } }

        private Parameters parameters;
        public Parameters Parameters { get { return parameters; } }

        public CellularTopology(GeometricTopology geometricTopology, Parameters parameters)
        {
            this.parameters = parameters;

            // The GPS manager is created first because the generators manager takes it as an
            // argument.
            gpsRecordsManager = new GpsRecordsManager(carsManager, parameters.CellularTopologyParameters);
            generatorsManager = new GeneratorsManager(carsManager, parameters.TransitionFunctionParameters, gpsRecordsManager);

            BuildCellularTopology(geometricTopology, parameters.CellularTopologyParameters);

            InitializeSimulation(geometricTopology);
        }

        private void BuildCellularTopology(GeometricTopology geometricTopology, CellularTopologyParameters cellularTopologyParameters)
        {
            CellularTopologyBuilder cellularTopologyBuilder = new CellularTopologyBuilder(geometricTopology, cellularTopologyParameters);
            cellularTopologyBuilder.Build();
        }

        private void InitializeSimulation(GeometricTopology geometricTopology)
        {
            firstSimulationStepPerformed = false;
            List<ISimulationEventsGenerator> simulationEventsGenerators = new List<ISimulationEventsGenerator>();
            // The topology itself is the first event generator in the list, ahead of generators
            // and sensors.
            simulationEventsGenerators.Add(this);

            foreach (Lane lane in geometricTopology.Lanes)
            {
                if(lane.StartNode.ContainsGenerator)
                {
                    generatorsManager.InitializeGeneratorForSimulation(lane.StartNode.Generator, simulationEventsGenerators);
                }

                foreach (InnerNode innerNode in lane.InnerNodes)
                {
                    if (innerNode is SensorNode)
                    {
                        Sensor sensor = (innerNode as SensorNode).Sensor;
                        generatorsManager.InitializeGeneratorForSimulation(sensor, simulationEventsGenerators);
                        // Sensors get the cellular parameters in addition to being registered as
                        // event generators.
                        sensor.CellularTopologyParameters = parameters.CellularTopologyParameters;
                    }
                }
            }
            
            // The Simulation is built once with this list, so generators found after this point
            // are never scheduled.
            simulation = new Simulation(simulationEventsGenerators);
        }

        /// <summary>
        /// The first call returns zero and every later call returns P2_SimulationStepInterval. With
        /// a 1 s interval, steps run at model times 0, 1 s, 2 s and so on.
        /// </summary>
        public TimeSpan GetTimeToNextAction(Random random)
        {
            if(firstSimulationStepPerformed)
            {
                return parameters.CellularTopologyParameters.P2_SimulationStepInterval;
            }
            else
            {
                firstSimulationStepPerformed = true;
                return TimeSpan.Zero;
            }
        }

        public void PerformAction(Random random)
        {
            // Wall-clock time, not model time, is passed to NextTransitionFunctionStarted.
            DateTime timeOfNextAction = DateTime.Now;
            carsDictionariesMutex.WaitOne();
                OnNextTransitionFunctionStarted(timeOfNextAction);
                // The order matters. The current cars become the previous ones first, then cars
                // outside the topology are handled, generators act at the current model time, all
                // cars transition, and finally input GPS records are applied.
                carsManager.SwapCarsPreviousAndCurrentDictionaries();
                carsManager.ProcessCarsOutsideOfTopology();
                generatorsManager.ProcessGenerators(simulation.CurrentModelTime);
                carsManager.PerformTransitionForAllCars(random, simulation.CurrentModelTime);
                gpsRecordsManager.ProcessInputGPSRecords(simulation.CurrentModelTime);
            carsDictionariesMutex.ReleaseMutex();

            // These steps run after the mutex is released, so readers can access the dictionaries
            // again while they run.
            carsManager.PrepareCarsForNextSimulationStep();
            gpsRecordsManager.RecordCarsGPSLocations(simulation.CurrentModelTime);
            // The step is counted only after it has completed, and listeners are then notified of
            // the new count.
            simulationSteps++;
            OnSimulationStepsChanged();
        }

        private void OnSimulationStepsChanged()
        {
            if (SimulationStepsChanged != null)
            {
                SimulationStepsChanged(this, EventArgs.Empty);
            }
        }

        private void ResetSimulationStepsToPause()
        {
            simulationStepsToPause = ulong.MaxValue;
        }
        private void ResetSimulationStepsToPauseIfReached()
        {
            if (IsSimulationStepsToPauseReached)
            {
                ResetSimulationStepsToPause();
            }
        }

        private void RunOrStep()
        {
            // Clears a limit that has already been reached, so resuming does not pause again at
            // once. A limit that has not been reached yet is kept.
            ResetSimulationStepsToPauseIfReached();

            // Initialization happens only from the stopped state, so resuming after a pause keeps
            // the generator and GPS state.
            if (simulation.SimulationState == SimulationState.SimulationStopped)
            {
                generatorsManager.InitializeGenerators();
                gpsRecordsManager.LoadInputRecordsAndInitializeOutputRecords();
            }
        }

        public void Run(int? seed = null)
        {
            RunOrStep();
            simulation.Run(seed);
        }

        public void StepForward(int? seed = null)
        {
            RunOrStep();
            simulation.StepForward(seed);
        }

        public void Stop()
        {
            // After the simulation stops, the step counter, the first-step flag and the pause
            // limit all return to their initial values, so a later Run starts from zero.
            simulation.Stop();
            
            simulationSteps = 0;
            firstSimulationStepPerformed = false;
            OnSimulationStepsChanged();
            ResetSimulationStepsToPause();
            
            carsManager.ClearCars();

            // Generator work is finalized and GPS output is saved only after the cars are cleared.
            generatorsManager.FinalizeGeneratorsWork();
            gpsRecordsManager.ResetGPSInputRecordsInformationAndSaveOutputRecords();
        }

        public void Pause()
        {
            simulation.Pause();
        }

        private void OnNextTransitionFunctionStarted(DateTime dateTimeEventArg)
        {
            if (NextTransitionFunctionStarted != null)
            {
                NextTransitionFunctionStarted(this, new DateTimeEventArgs() { DateTime = dateTimeEventArg });
            }
        }

        /// <summary>
        /// Each disposed field is set to null, so a second call skips it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (carsDictionariesMutex != null)
                {
                    carsDictionariesMutex.Dispose();
                    carsDictionariesMutex = null;
                }

                if (simulation != null)
                {
                    simulation.Dispose();
                    simulation = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
