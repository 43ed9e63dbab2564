/*
 * Controls a simulation from the UI. When BuildCellularTopologyMessage arrives, it builds a new
 * CellularTopology from the geometric topology and parameters, turns the model-time and step-count
 * events into property-change notifications, and publishes the new topology through
 * CellularTopologyMessage. Commands for run, step, pause, stop, restart, speed and the time and
 * step alarms act on that topology and are enabled by its simulation state. The seed choice lives
 * in the settings; when a run starts from the stopped state, the seed actually used is saved as
 * the previous one. Properties that dereference cellularTopology need a build message to have
 * arrived first.
 */
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects;
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.GeneralParameters;
using Microscopic_Traffic_Simulator___Model.GeometricObjects;
using Microscopic_Traffic_Simulator___Model.SimulationControl;
using System;
using System.Windows.Input;

namespace Microscopic_Traffic_Simulator.ViewModels
{
    class SimulationControlViewModel : ViewModelBase
    {
        IInteractions interactions;
        ISettings settings;

        /// <summary>
        /// Replaced on every build message and null before the first one.
        /// </summary>
        CellularTopology cellularTopology;

        /// <summary>
        /// Holds the value in the speed box. It takes effect only when CustomSimulationSpeedCommand
        /// runs, and it is overwritten with the simulation's actual speed after Faster, Slower or a
        /// rebuild.
        /// </summary>
        double customSimulationSpeed;
        /// <summary>
        /// Kept here as well as on the simulation so the choice carries over when the topology is
        /// rebuilt; BuildCellularTopology copies it onto each new simulation.
        /// </summary>
        bool isMaxSimulationSpeed;

        ICommand switchToConstructionModeCommand;
        ICommand forwardCommand;
        ICommand forwardStepCommand;
        ICommand stopCommand;
        ICommand pauseCommand;
        ICommand fasterCommand;
        ICommand slowerCommand;
        ICommand customSimulationSpeedCommand;
        ICommand restartCommand;
        ICommand applyTimeAlarmCommand;
        ICommand applySimulationStepsAlarmCommand;
        ICommand resetModelTimeAlarmCommand;
        ICommand resetSimulationStepsAlarmCommand;

        // Published
        internal class SwitchToConstructionModeMessage : Messages.Message { }
        internal class CellularTopologyMessage : Messages.ParameterizedMessage<CellularTopology> { }

        internal CellularTopology CellularTopology
        {
            get { return cellularTopology; }
        }

        public double SimulationSpeed
        {
            get { return cellularTopology.Simulation.SimulationSpeed; }
            private set { cellularTopology.Simulation.SimulationSpeed = value; }
        }

        public int Seed
        {
            get { return cellularTopology.Simulation.UsedSeed; }
        }
        public int CustomSeed { get; set; }

        public bool IsPreviousSeedAvailable
        {
            get { return !settings.PreviousSeedNull; }
            // Making the previous seed unavailable also turns off its use, so RunOrStepForward
            // cannot choose a seed that is not there. This setter does not call settings.Save
            // itself.
            set
            {
                settings.PreviousSeedNull = !value;

                if (settings.PreviousSeedNull)
                    IsPreviousSeedUsed = false;

                OnPropertyChanged("IsPreviousSeedAvailable");
            }
        }
        public bool IsPreviousSeedUsed
        {
            get { return settings.IsPreviousSeedUsed; }
            set 
            {
                settings.IsPreviousSeedUsed = value;
                settings.Save();

                OnPropertyChanged("IsPreviousSeedUsed");
            }
        }
        public bool IsSeedSettingAutomatic
        {
            get { return settings.IsSeedSettingAutomatic; }
            set
            {
                settings.IsSeedSettingAutomatic = value;
                settings.Save();
            }
        }
        public ulong SimulationSteps
        {
            get { return cellularTopology.SimulationSteps; }
        }
        
        public ulong SimulationStepsToPause
        {
            get { return cellularTopology.SimulationStepsToPause; }
            set
            {
                cellularTopology.SimulationStepsToPause = value;
                OnPropertyChanged("SimulationStepsToPause");
            }
        }
        /// <summary>
        /// Staging value for the steps alarm; it reaches the model only through
        /// ApplySimulationStepsAlarmCommand.
        /// </summary>
        public ulong SimulationStepsToPauseToSet { get; set; }

        public TimeSpan ModelTime
        {
            get { return cellularTopology.Simulation.CurrentModelTime; }
        }
        public TimeSpan ModelTimeToPause
        {
            get { return cellularTopology.Simulation.ModelTimeToPause; }
            set
            {
                cellularTopology.Simulation.ModelTimeToPause = value;
                OnPropertyChanged("ModelTimeToPause");
            }
        }
        /// <summary>
        /// Staging value for the time alarm; it reaches the model only through
        /// ApplyTimeAlarmCommand.
        /// </summary>
        public TimeSpan ModelTimeToPauseToSet { get; set; }

        public double CustomSimulationSpeed
        {
            get { return customSimulationSpeed; }
            set 
            {
                customSimulationSpeed = value;
                OnPropertyChanged("CustomSimulationSpeed");
            }
        }

        bool IsNotRunning
        {
            // True in every state except running, so Forward and Step are enabled when stopped or
            // paused.
            get { return cellularTopology.Simulation.SimulationState != SimulationState.SimulationRunning; }
        }

        bool CanPause
        {
            get { return cellularTopology.Simulation.SimulationState == SimulationState.SimulationRunning; }
        }

        bool SimulationStarted
        {
            // True when running or paused, which enables Stop and Restart.
            get { return CanPause || cellularTopology.Simulation.SimulationState == SimulationState.SimulationPaused; }
        }

        public bool IsMaxSimulationSpeed
        {
            get { return isMaxSimulationSpeed; }
            set 
            {
                // Only a real change reaches the simulation. It notifies IsNotMaxSimulationSpeed,
                // which enables or disables the speed commands, and does not notify
                // IsMaxSimulationSpeed itself.
                if (isMaxSimulationSpeed != value)
                {
                    isMaxSimulationSpeed = value;
                    cellularTopology.Simulation.IsMaxSimulationSpeed = isMaxSimulationSpeed;
                    OnPropertyChanged("IsNotMaxSimulationSpeed");
                }

            }
        }

        public bool IsNotMaxSimulationSpeed
        {
            get { return !isMaxSimulationSpeed; }
        }


        public ICommand SwitchToConstructionModeCommand
        {
            get { return switchToConstructionModeCommand ?? (switchToConstructionModeCommand = new ObservableRelayCommand(param => SwitchToConstructionMode())); }
        }

        public ICommand ForwardCommand
        {
            get { return forwardCommand ?? (forwardCommand = new ObservableRelayCommand(param => Run(), param => IsNotRunning)); }
        }

        public ICommand ForwardStepCommand
        {
            get { return forwardStepCommand ?? (forwardStepCommand = new ObservableRelayCommand(param => Step(), param => IsNotRunning)); }
        }

        public ICommand StopCommand
        {
            get { return stopCommand ?? (stopCommand = new ObservableRelayCommand(param => Stop(), param => SimulationStarted)); }
        }

        public ICommand PauseCommand
        {
            get { return pauseCommand ?? (pauseCommand = new ObservableRelayCommand(param => Pause(), param => CanPause)); }
        }

        public ICommand FasterCommand
        {
            get 
            {
                return fasterCommand ?? ( fasterCommand = new ObservableRelayCommand(
                                                        param =>
                                                        {
                                                            // Works on the simulation's own speed, so 1.0
                                                            // becomes 2.0 here and 0.5 in SlowerCommand. The
                                                            // speed box is then synced to the new value, and the
                                                            // command is disabled at max speed.
                                                            SimulationSpeed *= 2;
                                                            OnPropertyChanged("SimulationSpeed");
                                                            CustomSimulationSpeed = cellularTopology.Simulation.SimulationSpeed;
                                                        },  
                                                        param => IsNotMaxSimulationSpeed)); 
            }
        }

        public ICommand SlowerCommand
        {
            get 
            { 
                return slowerCommand ?? (slowerCommand = new ObservableRelayCommand(
                                                            param =>
                                                            {
                                                                SimulationSpeed /= 2;
                                                                OnPropertyChanged("SimulationSpeed");
                                                                CustomSimulationSpeed = cellularTopology.Simulation.SimulationSpeed;
                                                            },
                                                            param => IsNotMaxSimulationSpeed));
            }
        }

        public ICommand CustomSimulationSpeedCommand
        {
            get 
            { 
                return customSimulationSpeedCommand ?? (customSimulationSpeedCommand = new ObservableRelayCommand(
                                                                                        param =>
                                                                                        {
                                                                                            // Copies the typed value onto the simulation; the
                                                                                            // speed box already holds it, so it is not
                                                                                            // rewritten.
                                                                                            SimulationSpeed = customSimulationSpeed;
                                                                                            OnPropertyChanged("SimulationSpeed");
                                                                                        },
                                                                                        param => IsNotMaxSimulationSpeed));
            }
        }

        public ICommand RestartCommand
        {
            // Calls this class's own Stop and Run, so alarm notifications and seed bookkeeping
            // happen just as they do for a manual stop followed by a run.
            get { return restartCommand ?? (restartCommand = new ObservableRelayCommand(param => { Stop(); Run(); }, param => SimulationStarted)); }
        }

        public ICommand ApplyTimeAlarmCommand
        {
            get { return applyTimeAlarmCommand ?? (applyTimeAlarmCommand = new RelayCommand(param => ModelTimeToPause = ModelTimeToPauseToSet)); }
        }

        public ICommand ApplySimulationStepsAlarmCommand
        {
            get { return applySimulationStepsAlarmCommand ?? (applySimulationStepsAlarmCommand = new RelayCommand(param => SimulationStepsToPause = SimulationStepsToPauseToSet)); }
        }

        public ICommand ResetModelTimeAlarmCommand
        {
            // Resetting stores the largest representable value; there is no separate off flag.
            get { return resetModelTimeAlarmCommand ?? (resetModelTimeAlarmCommand = new RelayCommand(param => ModelTimeToPause = TimeSpan.MaxValue)); }
        }

        public ICommand ResetSimulationStepsAlarmCommand
        {
            get { return resetSimulationStepsAlarmCommand ?? (resetSimulationStepsAlarmCommand = new RelayCommand(param => SimulationStepsToPause = ulong.MaxValue)); }
        }

        /// <summary>
        /// ViewModel whose task is to control simulation. Subscribes to message about building the cellular topology.
        /// </summary>
        internal SimulationControlViewModel(Messages.Messenger messenger, IInteractions interactions, ISettings settings)
        {
            this.messenger = messenger;
            this.interactions = interactions;
            this.settings = settings;

            // Every build message rebuilds the topology through BuildCellularTopology.
            messenger.GetEvent<ConstructionViewModel.BuildCellularTopologyMessage>().Subscribe(
                (topology, parameters) => BuildCellularTopology(topology, parameters));
        }

        void BuildCellularTopology(GeometricTopology geometricTopology, Parameters parameters)
        {
            // Handlers are removed from the old topology before it is replaced, so it stops
            // notifying this view model. This step is skipped on the first build, when there is no
            // old topology.
            if (cellularTopology != null)
            {
                cellularTopology.Simulation.ModelTimeChanged -= Simulation_ModelTimeChanged;
                cellularTopology.SimulationStepsChanged -= cellularTopology_SimulationStepsChanged;
            }

            cellularTopology = new CellularTopology(geometricTopology, parameters);
            // The new simulation takes the current max-speed choice, and the speed box is reset to
            // the new simulation's speed.
            cellularTopology.Simulation.IsMaxSimulationSpeed = isMaxSimulationSpeed;
            CustomSimulationSpeed = cellularTopology.Simulation.SimulationSpeed;

            cellularTopology.Simulation.ModelTimeChanged += Simulation_ModelTimeChanged;
            cellularTopology.SimulationStepsChanged      += cellularTopology_SimulationStepsChanged;

            // Published last, after the events are wired, so subscribers receive a fully set-up
            // topology.
            messenger.GetEvent<CellularTopologyMessage>().Publish(cellularTopology);
        }

        void SwitchToConstructionMode()
        {
            // A running simulation is stopped first; a paused one is left as it is.
            if (cellularTopology.Simulation.SimulationState == SimulationState.SimulationRunning)
                Stop();

            cellularTopology.GeneratorsManager.DetachFromGeneratorEvents();
            messenger.GetEvent<SwitchToConstructionModeMessage>().Publish();
        }

        void Run()
        {
            RunOrStepForward(cellularTopology.Run);
        }

        /// <summary>
        /// Enqueues only one simulation step.
        /// </summary>
        void Step()
        {
            RunOrStepForward(cellularTopology.StepForward);
        }

        /// <summary>
        /// Invokes parameter method.
        /// </summary>
        void RunOrStepForward(Action<int?> runOrStepForward)
        {
            // The seed stays null unless the simulation is stopped, so continuing from the paused
            // state passes null.
            int? seed = null;
            var noSimulationStarted = false;

            if (cellularTopology.Simulation.SimulationState == SimulationState.SimulationStopped)
            {
                noSimulationStarted = true;

                // Seed priority: automatic mode passes null, then the saved previous seed if that
                // option is on, then CustomSeed. For example, with automatic off, previous-seed
                // use on and 42 saved, 42 is passed.
                if (settings.IsSeedSettingAutomatic)    seed = null;
                else if (settings.IsPreviousSeedUsed)   seed = settings.PreviousSeed;
                else seed = CustomSeed;
            }

            runOrStepForward(seed);

            // After a fresh start, the seed actually used is read back from the simulation (this
            // covers automatic mode, where null was passed), stored as the previous seed, marked
            // available and saved.
            if (noSimulationStarted)
            {
                settings.PreviousSeed = cellularTopology.Simulation.UsedSeed;
                IsPreviousSeedAvailable = true;
                settings.Save();
            }

            // Lets bindings re-read the alarm values and the seed after the model call.
            RefreshAlarmAndSeedProperties();
        }

        void RefreshAlarmAndSeedProperties()
        {
            RefreshAlarmProperties();
            OnPropertyChanged("Seed");
        }

        void Stop()
        {
            cellularTopology.Stop();

            // Only the alarm properties are refreshed here, not Seed.
            RefreshAlarmProperties();
        }

        void Pause()
        {
            cellularTopology.Pause();
        }

        void Simulation_ModelTimeChanged(object sender, EventArgs e)
        {
            // This handler and the next one are attached to each new topology and removed on
            // rebuild; they only forward model changes as property notifications.
            OnPropertyChanged("ModelTime");
        }

        void cellularTopology_SimulationStepsChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("SimulationSteps");
        }

        void RefreshAlarmProperties()
        {
            OnPropertyChanged("ModelTimeToPause");
            OnPropertyChanged("SimulationStepsToPause");
        }
    }
}
