/*
 * Ties the main window's state to the file that backs the current geometric topology. It creates
 * the canvas, construction and simulation-control view models around one shared messenger, and it
 * listens on that messenger to switch the top panel and to clear the saved flag. The new, open and
 * save commands all pass through TestIfCurrentTopologyChangesAreSavedAndAskForAction, which may
 * prompt the user and save first. The "last topology path" setting is the shared state that
 * decides where Save writes and what Initialize reopens. Each successful open or save updates the
 * path and persists the settings at once.
 */
using System;
using System.IO;
using System.Windows.Input;

using Microscopic_Traffic_Simulator.ViewModels.Messages;
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.GeneralParameters;
using Microscopic_Traffic_Simulator___Model.GeometricObjects;

namespace Microscopic_Traffic_Simulator.ViewModels
{
    class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised after a topology is created or opened, once any running simulation's generators
        /// have been detached.
        /// </summary>
        public event EventHandler AnotherTopologyInitializedOrOpened;

        IInteractions interactions;
        ISettings settings;
        Action<string> switchLanguage;

        ViewModelBase currentTopPanelViewModel;
        CanvasViewModel canvasViewModel;
        ConstructionViewModel constructionViewModel;
        SimulationControlViewModel simulationControlViewModel;
        string geometricTopologyName;
        /// <summary>
        /// True only right after a successful open or save; any GeometricTopologyModifiedMessage
        /// sets it back to false.
        /// </summary>
        bool hasChangesSaved;
        string uiCultureName;

        ICommand newGeometricTopologyCommand;
        ICommand openGeometricTopologyCommand;
        ICommand saveGeometricTopologyAsCommand;
        ICommand saveGeometricTopologyCommand;
        ICommand switchLanguageCommand;

        public ViewModelBase CurrentTopPanelViewModel
        {
            get
            {
                return currentTopPanelViewModel;
            }
            set
            {
                currentTopPanelViewModel = value;
                OnPropertyChanged("CurrentTopPanelViewModel");
            }
        }

        public CanvasViewModel CanvasViewModel
        {
            get
            {
                return canvasViewModel;
            }
        }

        public ConstructionViewModel ConstructionViewModel
        {
            get
            {
                return constructionViewModel;
            }
        }

        public SimulationControlViewModel SimulationControlViewModel
        {
            get
            {
                return simulationControlViewModel;
            }
        }

        public string GeometricTopologyName
        {
            get
            {
                return geometricTopologyName;
            }
            set
            {
                geometricTopologyName = value;
                OnPropertyChanged("GeometricTopologyName");
            }
        }

        public bool HasChangesSaved
        {
            get
            {
                return hasChangesSaved;
            }
            set
            {
                hasChangesSaved = value;
                OnPropertyChanged("HasChangesSaved");
            }
        }

        /// <summary>
        /// Lets a new, never-saved, empty topology count as saved, so replacing it does not prompt;
        /// a missing path alone is not enough if the topology has content.
        /// </summary>
        private bool HasChangesSavedOrIsNeverSavedAndEmpty
        {
            get
            {
                return hasChangesSaved || ((string.IsNullOrEmpty(settings.LastGeometricTopologyPath) && (ConstructionViewModel.GeometricTopology == null || constructionViewModel.GeometricTopology.IsEmpty)));
            }
        }

        public string UICultureName
        {
            get
            {
                return uiCultureName;
            }
            set
            {
                uiCultureName = value;
                OnPropertyChanged("UICultureName");
            }
        }

        public ICommand NewGeometricTopologyCommand
        {
            get
            {
                if (newGeometricTopologyCommand == null)
                    newGeometricTopologyCommand = new ObservableRelayCommand(i => NewGeometricTopology(((String)i)));

                return newGeometricTopologyCommand;
            }
        }

        public ICommand OpenGeometricTopologyCommand
        {
            get
            {
                if (openGeometricTopologyCommand == null)
                    openGeometricTopologyCommand = new ObservableRelayCommand(i => ChooseGeometricTopologyAndOpenIt());

                return openGeometricTopologyCommand;
            }
        }

        public ICommand SaveGeometricTopologyAsCommand
        {
            get
            {
                if (saveGeometricTopologyAsCommand == null)
                    saveGeometricTopologyAsCommand = new RelayCommand(i => ChooseGeometricTopologyAndSaveItAs());

                return saveGeometricTopologyAsCommand;
            }
        }

        public ICommand SaveGeometricTopologyCommand
        {
            get
            {
                // The command can run only while there are unsaved changes; it is disabled right
                // after an open or save.
                if (saveGeometricTopologyCommand == null)
                    saveGeometricTopologyCommand = new RelayCommand(i => ChooseGeometricTopologyAndSaveIt(), i => !hasChangesSaved);

                return saveGeometricTopologyCommand;
            }
        }

        public ICommand SwitchLanguageCommand
        {
            get
            {
                if (switchLanguageCommand == null)
                    switchLanguageCommand = new RelayCommand(uiCultureName => SwitchLanguage(((String)uiCultureName)));

                return switchLanguageCommand;
            }
        }

        /// <summary>
        /// Child view models are built first, around the messenger, so the subscriptions below can
        /// refer to them. The constructor parameters are stored last, which is fine because the
        /// handlers run only when messages arrive later.
        /// </summary>
        public MainViewModel(IInteractions interactions, ISettings settings, Action<string> switchLanguage)
        {
            this.messenger = new Messenger();
            canvasViewModel = new CanvasViewModel(messenger);
            constructionViewModel = new ConstructionViewModel(messenger);
            simulationControlViewModel = new SimulationControlViewModel(messenger, interactions, settings);

            // The backing field is set directly, so no PropertyChanged is raised during
            // construction.
            currentTopPanelViewModel = constructionViewModel;

            messenger.GetEvent<ConstructionViewModel.BuildCellularTopologyMessage>()
                .Subscribe((GeometricTopology geometricTopology, Parameters parameters) =>
                            {
                              CurrentTopPanelViewModel = simulationControlViewModel;
                            });

            messenger.GetEvent<SimulationControlViewModel.SwitchToConstructionModeMessage>()
                .Subscribe(() => 
                            {
                                CurrentTopPanelViewModel = constructionViewModel;
                            });

            messenger.GetEvent<ConstructionViewModel.GeometricTopologyModifiedMessage>()
                .Subscribe(() => HasChangesSaved = false);

            this.interactions = interactions;
            this.settings = settings;
            this.switchLanguage = switchLanguage;
        }

        /// <summary>
        /// Opens the last used file if it still exists. A missing file or a failed open clears the
        /// stored path and falls back to a new topology, so a broken file does not block startup.
        /// </summary>
        public void Initialize(string newTopologyName, string languageOnStartup)
        {
            UICultureName = languageOnStartup;

            if (string.IsNullOrEmpty(settings.LastGeometricTopologyPath) || !File.Exists(settings.LastGeometricTopologyPath))
            {
                settings.LastGeometricTopologyPath = String.Empty;
                NewGeometricTopology(newTopologyName);
                return;
            }

            try
            {
                OpenGeometricTopology(settings.LastGeometricTopologyPath);
            }
            catch
            {
                settings.LastGeometricTopologyPath = String.Empty;
                NewGeometricTopology(newTopologyName);
            }
        }

        /// <summary>
        /// Aborts without changes if the user cancels the save prompt. A null path marks the
        /// topology as never saved, so a later Save falls through to Save As. HasChangesSaved
        /// becomes false, but the empty check above keeps this blank topology from prompting again.
        /// </summary>
        internal void NewGeometricTopology(string newTopologyName)
        {
            if (!TestIfCurrentTopologyChangesAreSavedAndAskForAction())
            {
                return;
            }

            GeometricTopologyName = newTopologyName;
            settings.LastGeometricTopologyPath = null;
            settings.Save();
            constructionViewModel.CreateNewGeometricTopology();
            HasChangesSaved = false;
            // Must run before the panel switch below: the detach check reads
            // CurrentTopPanelViewModel and would miss a running simulation once the panel is reset
            // to construction.
            OnAnotherTopologyCreatedOrOpened();

            CurrentTopPanelViewModel = constructionViewModel;
        }

        /// <summary>
        /// Loading happens first, so if it throws, the name, saved flag and stored path keep their
        /// old values and the caller's catch decides what to do.
        /// </summary>
        private void OpenGeometricTopology(string path)
        {
            constructionViewModel.OpenGeometricTopology(path);
            GeometricTopologyName = Path.GetFileNameWithoutExtension(path);
            HasChangesSaved = true;
            settings.LastGeometricTopologyPath = path;
            settings.Save();
            OnAnotherTopologyCreatedOrOpened();

            CurrentTopPanelViewModel = constructionViewModel;
        }

        /// <summary>
        /// A failed save throws before the saved flag or stored path changes, so the topology
        /// remains marked as unsaved.
        /// </summary>
        private void SaveGeometricTopology(string path)
        {
            constructionViewModel.SaveGeometricTopology(path);
            GeometricTopologyName = Path.GetFileNameWithoutExtension(path);
            HasChangesSaved = true;
            settings.LastGeometricTopologyPath = path;
            settings.Save();
        }

        /// <summary>
        /// The path dialog opens only after the unsaved-changes check passes; a null path means the
        /// dialog was cancelled. Load errors are shown to the user instead of being thrown.
        /// </summary>
        private void ChooseGeometricTopologyAndOpenIt()
        {
            if (!TestIfCurrentTopologyChangesAreSavedAndAskForAction())
            {
                return;
            }

            var path = interactions.GetPathToOpenTopologyFile();

            if (path == null)
            {
                return;
            }

            try
            {
                OpenGeometricTopology(path);
            }
            catch (Exception ex)
            {
                interactions.ScreamErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// A null stored path means the topology was never saved (see NewGeometricTopology), so the
        /// user is sent to the Save As dialog.
        /// </summary>
        private void ChooseGeometricTopologyAndSaveIt()
        {
            if (settings.LastGeometricTopologyPath == null)
            {
                ChooseGeometricTopologyAndSaveItAs();
                return;
            }

            try
            {
                SaveGeometricTopology(settings.LastGeometricTopologyPath);
            }
            catch (Exception ex)
            {
                interactions.ScreamErrorMessage(ex.Message);
            }
        }

        private void ChooseGeometricTopologyAndSaveItAs()
        {
            var path = interactions.GetPathToSaveTopologyFile();

            if (path == null)
            {
                return;
            }

            try
            {
                SaveGeometricTopology(path);
            }
            catch (Exception ex)
            {
                interactions.ScreamErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the caller may go on and false to abort. The prompt result is read as:
        /// null = cancel, true = save first, false = discard. Example: the topology has edits and
        /// was never saved, the user picks Yes, then cancels the file dialog; the method returns
        /// false and nothing is replaced. If the save fails, the error is shown and false is
        /// returned, so no edits are lost.
        /// </summary>
        private bool TestIfCurrentTopologyChangesAreSavedAndAskForAction()
        {
            if (!HasChangesSavedOrIsNeverSavedAndEmpty)
            {
                var result = interactions.SaveChangesYesNoCancel();

                if (!result.HasValue)
                {
                    return false;
                }

                if (result.Value)
                {
                    string path;

                    if (settings.LastGeometricTopologyPath == null)
                    {
                        path = interactions.GetPathToSaveTopologyFile();

                        if (path == null)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        path = settings.LastGeometricTopologyPath;
                    }

                    try
                    {
                        SaveGeometricTopology(path);
                    }
                    catch (Exception ex)
                    {
                        interactions.ScreamErrorMessage(ex.Message);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The external callback applies the culture first; the bound property is updated
        /// afterwards so the UI reflects the switch.
        /// </summary>
        private void SwitchLanguage(String uiCultureName)
        {
            switchLanguage(uiCultureName);
            this.UICultureName = uiCultureName;
        }

        /// <summary>
        /// Shares the unsaved-changes logic, so closing can be cancelled or can trigger a save.
        /// </summary>
        internal bool CanBeClosed()
        {
            return TestIfCurrentTopologyChangesAreSavedAndAskForAction();
        }

        private void OnAnotherTopologyCreatedOrOpened()
        {
            // Generators are detached only when the simulation panel is showing and its simulation
            // is not stopped.
            if (this.CurrentTopPanelViewModel == this.SimulationControlViewModel &&
                this.SimulationControlViewModel.CellularTopology.Simulation.SimulationState != Microscopic_Traffic_Simulator___Model.SimulationControl.SimulationState.SimulationStopped)
            {
                this.SimulationControlViewModel.CellularTopology.GeneratorsManager.DetachFromGeneratorEvents();
            }

            if (this.AnotherTopologyInitializedOrOpened != null)
                this.AnotherTopologyInitializedOrOpened(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds a fresh instance on each call, wired to the same messenger, settings and
        /// interactions as the rest of the window.
        /// </summary>
        internal ParametersViewModel GetParametersViewModel()
        {
            var newParametersViewModel = new ParametersViewModel(messenger, settings, interactions);
            newParametersViewModel.Initialize();

            return newParametersViewModel;
        }
    }
}
