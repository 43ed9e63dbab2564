/*
 * Backs the parameters dialog. Each simulation parameter is a bindable property that reads and
 * writes straight into a Parameters object, and commands restore defaults, import from a file,
 * export to a file or publish the current set. Initialize must run before the properties are read.
 * It loads the file remembered in the settings, or falls back to defaults when no file is
 * remembered or the file fails to load. A successful import or export stores the file path in the
 * settings and saves them, so the next Initialize reopens that file.
 */
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.GeneralParameters;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;

namespace Microscopic_Traffic_Simulator.ViewModels
{
    class ParametersViewModel : ViewModelBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until Initialize, SetDefaults or a successful Import assigns it, and every P
        /// property dereferences it.
        /// </summary>
        Parameters parameters;

        IInteractions interactions;
        ISettings settings;

        ICommand defaultCommand;
        ICommand importCommand;
        ICommand exportCommand;
        ICommand okCommand;

        internal class ParametersMessage : Messages.ParameterizedMessage<Parameters> { }

        /// <summary>
        /// A stored path ending in traffic.xml is shown as traffic.
        /// </summary>
        public string LastUsedParametersFileName 
        {
            get { return Path.GetFileNameWithoutExtension(PathToParameters); }
        }

        string PathToParameters
        {
            get { return settings.PathToParameters; }
            // Setting the path saves the settings at once and notifies LastUsedParametersFileName,
            // because that property is derived from this one and has no setter of its own.
            set
            {
                settings.PathToParameters = value;
                settings.Save();

                OnPropertyChanged("LastUsedParametersFileName");
            }
        }

        /// <summary>
        /// P1. Cell length [m]
        /// </summary>
        public double P1_CellLength
        {
            get { return parameters.CellularTopologyParameters.P1_CellLength; }
            // Like the other P setters, this writes into the nested parameter group and raises a
            // notification under its own property name only, with no range check.
            set 
            { 
                parameters.CellularTopologyParameters.P1_CellLength = value;
                OnPropertyChanged("P1_CellLength");
            }
        }

        /// <summary>
        /// P2. Simulation step interval.
        /// </summary>
        public TimeSpan P2_SimulationStepInterval
        {
            get { return parameters.CellularTopologyParameters.P2_SimulationStepInterval; }
            set 
            { 
                parameters.CellularTopologyParameters.P2_SimulationStepInterval = value;
                OnPropertyChanged("P2_SimulationStepInterval");
            }
        }

        /// <summary>
        /// P5. Low-speed deceleration probability
        /// </summary>
        public double P5_LowSpeedDecProbability
        {
            get { return parameters.TransitionFunctionParameters.P5_LowSpeedDecProbability; }
            set 
            { 
                parameters.TransitionFunctionParameters.P5_LowSpeedDecProbability = value;
                OnPropertyChanged("P5_LowSpeedDecProbability");
            }
        }

        /// <summary>
        /// P6. Deceleration probability speed bound [m/s]
        /// </summary>
        public int P6_DecProbabilitySpeedBound
        {
            get { return parameters.TransitionFunctionParameters.P6_DecProbabilitySpeedBound; }
            set 
            { 
                parameters.TransitionFunctionParameters.P6_DecProbabilitySpeedBound = value;
                OnPropertyChanged("P6_DecProbabilitySpeedBound");
            }
        }

        /// <summary>
        /// P7. Acceleration probability
        /// </summary>
        public double P7_AccelerationProbability
        {
            get { return parameters.TransitionFunctionParameters.P7_AccelerationProbability; }
            set 
            { 
                parameters.TransitionFunctionParameters.P7_AccelerationProbability = value;
                OnPropertyChanged("P7_AccelerationProbability");
            }
                
        }

        /// <summary>
        /// P8. High-speed deceleration probability
        /// </summary>
        public double P8_HighSpeedDecProbability
        {
            get { return parameters.TransitionFunctionParameters.P8_HighSpeedDecProbability; }
            set 
            { 
                parameters.TransitionFunctionParameters.P8_HighSpeedDecProbability = value;
                OnPropertyChanged("P8_HighSpeedDecProbability");
            }
        }

        /// <summary>
        /// P9. Deceleration rate when the leading driver accelerates [m/s^2]
        /// </summary>
        public double P9_DecRateWhenLeadingAcc
        {
            get { return parameters.TransitionFunctionParameters.P9_DecRateWhenLeadingAcc; }
            set 
            { 
                parameters.TransitionFunctionParameters.P9_DecRateWhenLeadingAcc = value;
                OnPropertyChanged("P9_DecRateWhenLeadingAcc");
            }
        }

        /// <summary>
        /// P10. Deceleration rate when the leading driver decelerates [m/s^2]
        /// </summary>
        public double P10_DecRateWhenLeadingDec
        {
            get { return parameters.TransitionFunctionParameters.P10_DecRateWhenLeadingDec; }
            set 
            { 
                parameters.TransitionFunctionParameters.P10_DecRateWhenLeadingDec = value;
                OnPropertyChanged("P10_DecRateWhenLeadingDec");
            }
        }


        public ICommand DefaultCommand
        {
            // Commands are created on first access and then reused.
            get { return defaultCommand ?? (defaultCommand = new RelayCommand(param => SetDefaults())); }
        }

        public ICommand ImportCommand
        {
            get { return importCommand ?? (importCommand = new RelayCommand(param => Import())); }
        }

        public ICommand ExportCommand
        {
            get { return exportCommand ?? (exportCommand = new RelayCommand(param => Export())); }
        }

        public ICommand OkCommand
        {
            get { return okCommand ?? (okCommand = new RelayCommand(param => UseParameters())); }
        }

        public ParametersViewModel(Messages.Messenger messenger, ISettings settings, IInteractions interactions)
        {
            this.messenger = messenger;
            this.settings = settings;
            this.interactions = interactions;
        }

        public void Initialize()
        {
            // An empty stored path means no file is remembered, so defaults are used without
            // reading the disk.
            if (PathToParameters == string.Empty)
            {
                SetDefaults();
                return;
            }

            // Deserialized here rather than through Import, which shows its own errors and would
            // leave no parameters behind.
            try
            {
                // On success no change notification is raised here.
                parameters = Parameters.Deserialize(PathToParameters);
            }
            catch
            {
                // Any load failure clears the remembered path and falls back to defaults without
                // showing a message, so the same file is not tried again on the next start.
                PathToParameters = string.Empty;
                SetDefaults();
            }
        }

        void SetDefaults()
        {
            // The new object must exist before the setters below run, because each setter writes
            // into it.
            parameters = new Parameters();

            P1_CellLength = 1.0;
            P2_SimulationStepInterval = TimeSpan.FromSeconds(1);
            P5_LowSpeedDecProbability = 0.2;
            P6_DecProbabilitySpeedBound = 15;
            P7_AccelerationProbability = 0.8;
            P8_HighSpeedDecProbability = 0.1;
            P9_DecRateWhenLeadingAcc = 2.0;
            P10_DecRateWhenLeadingDec = 3.0;

            // Defaults come from no file, so the remembered path is cleared, which also saves the
            // settings.
            PathToParameters = string.Empty;

            // An empty property name is the INotifyPropertyChanged convention for all properties
            // having changed, so every binding refreshes, LastUsedParametersFileName included.
            OnPropertyChanged(string.Empty);
        }

        void Import()
        {
            var path = interactions.GetPathToOpenParametersFile();
            // A null or empty path means the user cancelled the dialog, and nothing changes.
            if (!string.IsNullOrEmpty(path))
                Import(path);
        }

        void Import(string path)
        {
            try
            {
                // The path is stored only after deserialization succeeds. A bad file therefore
                // leaves both the current parameters and the remembered path as they were, and its
                // error text is shown instead.
                parameters = Parameters.Deserialize(path);
                PathToParameters = path;
                OnPropertyChanged(string.Empty);
            }
            catch (Exception e)
            {
                interactions.ScreamErrorMessage(e.Message);
            }
        }

        void Export()
        {
            string path = interactions.GetPathToSaveParametersFile();
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    // Writes the current values, including edits not yet saved, and then remembers
                    // this file; if the write fails, the earlier path is kept.
                    parameters.Serialize(path);
                    PathToParameters = path;
                }
                catch (Exception e)
                {
                    interactions.ScreamErrorMessage(e.Message);
                }
            }
        }

        void UseParameters()
        {
            // Reaches every ParametersMessage subscriber registered through the same Messenger
            // instance.
            messenger.GetEvent<ParametersMessage>().Publish(parameters);
        }
    }
}
