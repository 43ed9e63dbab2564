/*
 * Drives MainViewModel and its child view models through their commands, with TestInteractions and
 * TestSettings standing in for dialogs and stored settings. Start builds a fresh MainViewModel on
 * the same interactions and settings objects. Paths, answers, errors and counters therefore carry
 * from one start to the next within a test. EnterSimulation adds a lane with a generator and
 * accepts the parameters dialog, which gives the simulation tests a cellular topology to control.
 * As with the model tests, each test runs in its own new working directory for the files it
 * writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Microscopic_Traffic_Simulator.Renderers;
using Microscopic_Traffic_Simulator.ViewModels;
using Microscopic_Traffic_Simulator___Model.GeometricObjects;
using Microscopic_Traffic_Simulator___Model.GeometricObjects.Lanes;
using Microscopic_Traffic_Simulator___Model.SimulationControl;
using Xunit;

namespace MicroscopicTrafficSimulator.Tests
{
    /// <summary>
    /// Drives the view models as MainWindow and its views do.
    /// </summary>
    [Collection(WorkingDirectoryCollection.Name)]
    public class ViewModelTests
    {
        /// <summary>
        /// xUnit makes these fields anew for each test; every MainViewModel within one test shares
        /// them.
        /// </summary>
        TestInteractions interactions = new TestInteractions();
        TestSettings settings = new TestSettings();
        /// <summary>
        /// Languages passed to the switch callback that MainViewModel receives.
        /// </summary>
        List<string> languagesSwitchedTo = new List<string>();
        /// <summary>
        /// Counts AnotherTopologyInitializedOrOpened over every Start and command in a test.
        /// </summary>
        int topologiesInitializedOrOpened;

        public ViewModelTests()
        {
            TestModel.EnterNewWorkingDirectory();
        }

        MainViewModel Start()
        {
            var mainViewModel = new MainViewModel(interactions, settings, language => languagesSwitchedTo.Add(language));
            mainViewModel.AnotherTopologyInitializedOrOpened += (sender, e) => topologiesInitializedOrOpened++;
            // Takes the name for a new topology and the UI culture, and opens the topology at
            // settings.LastGeometricTopologyPath or else makes a new one.
            mainViewModel.Initialize("New topology", "en-US");
            return mainViewModel;
        }

        /// <summary>
        /// Opens the parameters dialog with its defaults and presses OK.
        /// </summary>
        static SimulationControlViewModel EnterSimulation(MainViewModel mainViewModel)
        {
            mainViewModel.CanvasViewModel.BuildNewStraightLane(new Point(0, 0), new Point(150, 0));
            // Without a generator no cars would enter the lane.
            mainViewModel.CanvasViewModel.CreateGeneratorForLane(mainViewModel.CanvasViewModel.GeometricTopology.Lanes[0]);
            // Accepting the dialog builds the cellular topology and moves to the simulation
            // controls.
            mainViewModel.GetParametersViewModel().OkCommand.Execute(null);
            return mainViewModel.SimulationControlViewModel;
        }

        [Fact]
        public void Start_opens_the_last_topology_or_else_a_new_one()
        {
            var mainViewModel = Start();
            Assert.Equal("New topology", mainViewModel.GeometricTopologyName);
            Assert.True(mainViewModel.ConstructionViewModel.GeometricTopology.IsEmpty);
            Assert.Same(mainViewModel.ConstructionViewModel.GeometricTopology, mainViewModel.CanvasViewModel.GeometricTopology);
            Assert.Same(mainViewModel.ConstructionViewModel, mainViewModel.CurrentTopPanelViewModel);
            Assert.Equal("en-US", mainViewModel.UICultureName);
            // Initialize counts as the first topology made or opened.
            Assert.Equal(1, topologiesInitializedOrOpened);

            var geometricTopology = new GeometricTopology();
            geometricTopology.AddLane(new StraightLane(new Point(0, 0), new Point(10, 0)));
            geometricTopology.Serialize("crossing.gt");
            settings.LastGeometricTopologyPath = Path.GetFullPath("crossing.gt");
            mainViewModel = Start();
            Assert.Equal("crossing", mainViewModel.GeometricTopologyName);
            // A topology that has just been opened counts as saved.
            Assert.True(mainViewModel.HasChangesSaved);
            Assert.Single(mainViewModel.CanvasViewModel.GeometricTopology.Lanes);

            // A file that fails to open is forgotten, and a new topology takes its place.
            File.WriteAllText("broken.gt", "not a topology");
            settings.LastGeometricTopologyPath = Path.GetFullPath("broken.gt");
            mainViewModel = Start();
            Assert.Equal("New topology", mainViewModel.GeometricTopologyName);
            Assert.True(mainViewModel.CanvasViewModel.GeometricTopology.IsEmpty);
            // The path is cleared rather than kept, and no error message is shown.
            Assert.Null(settings.LastGeometricTopologyPath);
            Assert.Empty(interactions.ErrorMessages);

            // So is a file that is gone, with no question asked.
            settings.LastGeometricTopologyPath = Path.GetFullPath("gone.gt");
            mainViewModel = Start();
            Assert.True(mainViewModel.CanvasViewModel.GeometricTopology.IsEmpty);
            // No question is asked, because nothing unsaved existed to lose.
            Assert.Equal(0, interactions.SaveChangesQuestions);
        }

        [Fact]
        public void Lanes_and_generators_mark_the_topology_unsaved_and_new_open_save_and_save_as_ask_first()
        {
            var mainViewModel = Start();
            var canvasViewModel = mainViewModel.CanvasViewModel;
            canvasViewModel.BuildNewStraightLane(new Point(0, 0), new Point(100, 0));
            Assert.False(mainViewModel.HasChangesSaved);
            Assert.True(mainViewModel.SaveGeometricTopologyCommand.CanExecute(null));

            // Save asks for a file, since the topology has none yet.
            interactions.PathToSaveTopologyFile = Path.GetFullPath("first.gt");
            mainViewModel.SaveGeometricTopologyCommand.Execute(null);
            Assert.True(mainViewModel.HasChangesSaved);
            // Save cannot run again until something changes.
            Assert.False(mainViewModel.SaveGeometricTopologyCommand.CanExecute(null));
            Assert.Equal("first", mainViewModel.GeometricTopologyName);

            canvasViewModel.BuildNewBezierLane(new Point(0, 0), new Point(5, 5), new Point(10, 5), new Point(15, 0));
            Assert.IsType<BezierLane>(canvasViewModel.GeometricTopology.Lanes[1]);
            // Marked saved by hand, so the next assert shows that adding a generator alone marks
            // it unsaved.
            mainViewModel.HasChangesSaved = true;
            canvasViewModel.CreateGeneratorForLane(canvasViewModel.GeometricTopology.Lanes[1]);
            Assert.True(canvasViewModel.GeometricTopology.Lanes[1].StartNode.ContainsGenerator);
            Assert.False(mainViewModel.HasChangesSaved);

            // Cancel keeps the topology; Yes saves it to its file before the new one comes.
            interactions.SaveChangesAnswer = null;
            mainViewModel.NewGeometricTopologyCommand.Execute("Another");
            // Cancel left both lanes in place.
            Assert.Equal(2, canvasViewModel.GeometricTopology.Lanes.Count);
            // CanBeClosed asks as well, and Cancel makes it return false.
            Assert.False(mainViewModel.CanBeClosed());
            interactions.SaveChangesAnswer = true;
            mainViewModel.NewGeometricTopologyCommand.Execute("Another");
            Assert.Equal("Another", mainViewModel.GeometricTopologyName);
            Assert.True(canvasViewModel.GeometricTopology.IsEmpty);
            Assert.Equal(2, GeometricTopology.Deserialize("first.gt").Lanes.Count);
            // Three questions: the cancelled New, the cancelled CanBeClosed, and the New answered
            // Yes.
            Assert.Equal(3, interactions.SaveChangesQuestions);

            // An empty new topology closes without a question; No drops the changes.
            Assert.True(mainViewModel.CanBeClosed());
            canvasViewModel.BuildNewStraightLane(new Point(0, 0), new Point(1, 0));
            interactions.SaveChangesAnswer = false;
            interactions.PathToOpenTopologyFile = Path.GetFullPath("first.gt");
            mainViewModel.OpenGeometricTopologyCommand.Execute(null);
            Assert.Equal("first", mainViewModel.GeometricTopologyName);
            Assert.Equal(2, canvasViewModel.GeometricTopology.Lanes.Count);
            Assert.True(canvasViewModel.GeometricTopology.Lanes[1].StartNode.ContainsGenerator);
            // The count went up only for the New answered Yes and for this Open, not for the
            // cancelled New.
            Assert.Equal(3, topologiesInitializedOrOpened);

            interactions.PathToSaveTopologyFile = Path.GetFullPath("second.gt");
            mainViewModel.SaveGeometricTopologyAsCommand.Execute(null);
            Assert.Equal("second", mainViewModel.GeometricTopologyName);
            // Save As records the new path as the topology to open at the next start.
            Assert.Equal(interactions.PathToSaveTopologyFile, settings.LastGeometricTopologyPath);
            Assert.True(File.Exists("second.gt"));

            // A file that fails to open is reported and the topology stays.
            File.WriteAllText("broken.gt", "not a topology");
            interactions.PathToOpenTopologyFile = Path.GetFullPath("broken.gt");
            mainViewModel.OpenGeometricTopologyCommand.Execute(null);
            Assert.Single(interactions.ErrorMessages);
            // Opening the broken file reported one error and changed nothing.
            Assert.Equal("second", mainViewModel.GeometricTopologyName);
            Assert.Equal(2, canvasViewModel.GeometricTopology.Lanes.Count);
        }

        [Fact]
        public void Switching_the_language_asks_the_program_to_switch_it()
        {
            var mainViewModel = Start();
            mainViewModel.SwitchLanguageCommand.Execute("sk-SK");
            Assert.Equal(new[] { "sk-SK" }, languagesSwitchedTo);
            // The callback received the culture name, and the view model's UICultureName follows
            // it.
            Assert.Equal("sk-SK", mainViewModel.UICultureName);
        }

        [Fact]
        public void Zoom_slider_values_map_to_pixels_per_metre()
        {
            var zoomValuesGenerator = new ZoomValuesGenerator();
            Assert.Equal(0.01, zoomValuesGenerator.GetYValue(0));
            Assert.Equal(1, zoomValuesGenerator.GetYValue(50));
            // Each 50 units of the slider multiply the zoom by 100.
            Assert.Equal(100, zoomValuesGenerator.GetYValue(100));
            double previousZoom = 0;
            for (double sliderValue = 0.5; sliderValue < 100; sliderValue += 0.5)
            {
                double zoom = zoomValuesGenerator.GetYValue(sliderValue);
                // The zoom grows strictly at every half unit of the slider.
                Assert.True(zoom > previousZoom);
                previousZoom = zoom;
            }
        }

        [Fact]
        public void Parameters_are_exported_imported_and_reset_and_OK_builds_the_simulation()
        {
            var mainViewModel = Start();
            var parametersViewModel = mainViewModel.GetParametersViewModel();
            Assert.Equal(1.0, parametersViewModel.P1_CellLength);
            Assert.Equal(15, parametersViewModel.P6_DecProbabilitySpeedBound);

            parametersViewModel.P9_DecRateWhenLeadingAcc = 2.5;
            interactions.PathToSaveParametersFile = Path.GetFullPath("city.prm");
            parametersViewModel.ExportCommand.Execute(null);
            // The name shown is the file name without its extension.
            Assert.Equal("city", parametersViewModel.LastUsedParametersFileName);

            parametersViewModel.DefaultCommand.Execute(null);
            Assert.Equal(2.0, parametersViewModel.P9_DecRateWhenLeadingAcc);
            // Defaults also forget the parameters file in settings.
            Assert.Equal(string.Empty, settings.PathToParameters);

            interactions.PathToOpenParametersFile = Path.GetFullPath("city.prm");
            parametersViewModel.ImportCommand.Execute(null);
            Assert.Equal(2.5, parametersViewModel.P9_DecRateWhenLeadingAcc);
            // The next dialog starts from the file used last.
            Assert.Equal(2.5, mainViewModel.GetParametersViewModel().P9_DecRateWhenLeadingAcc);

            // A file that fails to import is reported and changes nothing; at the start of a
            // dialog it falls back to the defaults.
            File.WriteAllText("broken.prm", "not parameters");
            interactions.PathToOpenParametersFile = Path.GetFullPath("broken.prm");
            parametersViewModel.ImportCommand.Execute(null);
            // One error message is reported, and the values from the last import stay.
            Assert.Single(interactions.ErrorMessages);
            Assert.Equal(2.5, parametersViewModel.P9_DecRateWhenLeadingAcc);
            settings.PathToParameters = Path.GetFullPath("broken.prm");
            Assert.Equal(2.0, mainViewModel.GetParametersViewModel().P9_DecRateWhenLeadingAcc);
            // The broken file named in settings is cleared as well as replaced by the defaults.
            Assert.Equal(string.Empty, settings.PathToParameters);

            mainViewModel.CanvasViewModel.BuildNewStraightLane(new Point(0, 0), new Point(50, 0));
            parametersViewModel.OkCommand.Execute(null);
            Assert.Same(mainViewModel.SimulationControlViewModel, mainViewModel.CurrentTopPanelViewModel);
            var cellularTopology = mainViewModel.CanvasViewModel.CellularTopology;
            Assert.NotNull(cellularTopology);
            Assert.Same(cellularTopology, mainViewModel.SimulationControlViewModel.CellularTopology);
            // OK builds the simulation from the imported value 2.5, not from the defaults.
            Assert.Equal(2.5, cellularTopology.Parameters.TransitionFunctionParameters.P9_DecRateWhenLeadingAcc);
            // Building of lanes ends while the simulation is shown.
            Assert.Equal(BuildingMode.None, mainViewModel.CanvasViewModel.BuildingMode);
        }

        [Fact]
        public void Run_and_step_use_an_automatic_the_previous_or_a_custom_seed()
        {
            var simulationControlViewModel = EnterSimulation(Start());
            // No seed has been used yet, so there is no previous one to offer.
            Assert.False(simulationControlViewModel.IsPreviousSeedAvailable);

            simulationControlViewModel.ForwardStepCommand.Execute(null);
            Assert.Equal(1ul, simulationControlViewModel.SimulationSteps);
            int automaticSeed = simulationControlViewModel.Seed;
            // The seed of the run is stored as the previous seed at its first step.
            Assert.Equal(automaticSeed, settings.PreviousSeed);
            Assert.True(simulationControlViewModel.IsPreviousSeedAvailable);
            simulationControlViewModel.StopCommand.Execute(null);
            Assert.Equal(0ul, simulationControlViewModel.SimulationSteps);

            simulationControlViewModel.IsSeedSettingAutomatic = false;
            simulationControlViewModel.IsPreviousSeedUsed = true;
            simulationControlViewModel.ForwardStepCommand.Execute(null);
            // With automatic seeding off and the previous seed chosen, the run reuses the first
            // run's seed.
            Assert.Equal(automaticSeed, simulationControlViewModel.Seed);
            simulationControlViewModel.StopCommand.Execute(null);

            simulationControlViewModel.IsPreviousSeedUsed = false;
            simulationControlViewModel.CustomSeed = automaticSeed + 1;
            simulationControlViewModel.IsMaxSimulationSpeed = true;
            simulationControlViewModel.ForwardCommand.Execute(null);
            Assert.Equal(automaticSeed + 1, simulationControlViewModel.Seed);
            // A custom seed becomes the stored previous seed too.
            Assert.Equal(automaticSeed + 1, settings.PreviousSeed);
            // Forward cannot be used while the run is going.
            Assert.False(simulationControlViewModel.ForwardCommand.CanExecute(null));
            simulationControlViewModel.StopCommand.Execute(null);
            Assert.Equal(SimulationState.SimulationStopped, simulationControlViewModel.CellularTopology.Simulation.SimulationState);
        }

        [Fact]
        public void Alarms_pause_the_run_until_they_are_reset_and_restart_begins_anew()
        {
            var simulationControlViewModel = EnterSimulation(Start());
            var simulation = simulationControlViewModel.CellularTopology.Simulation;
            simulationControlViewModel.IsMaxSimulationSpeed = true;

            simulationControlViewModel.SimulationStepsToPauseToSet = 4;
            simulationControlViewModel.ApplySimulationStepsAlarmCommand.Execute(null);
            simulationControlViewModel.ForwardCommand.Execute(null);
            TestModel.WaitFor(() => simulation.SimulationState == SimulationState.SimulationPaused);
            Assert.Equal(4ul, simulationControlViewModel.SimulationSteps);
            // While paused, Pause is unavailable but Stop still works.
            Assert.False(simulationControlViewModel.PauseCommand.CanExecute(null));
            Assert.True(simulationControlViewModel.StopCommand.CanExecute(null));

            simulationControlViewModel.ModelTimeToPauseToSet = TimeSpan.FromSeconds(6);
            simulationControlViewModel.ApplyTimeAlarmCommand.Execute(null);
            simulationControlViewModel.ForwardCommand.Execute(null);
            TestModel.WaitFor(() => simulation.SimulationState == SimulationState.SimulationPaused);
            // The time alarm stops the run at 6 s of model time.
            Assert.Equal(TimeSpan.FromSeconds(6), simulationControlViewModel.ModelTime);

            // Reset alarms no longer pause the run; a step alarm that is set again does.
            simulationControlViewModel.ModelTimeToPauseToSet = TimeSpan.FromSeconds(7);
            simulationControlViewModel.ApplyTimeAlarmCommand.Execute(null);
            // Applying and then resetting each alarm sets it back to its maximum value, which
            // turns it off.
            simulationControlViewModel.ResetModelTimeAlarmCommand.Execute(null);
            simulationControlViewModel.ApplySimulationStepsAlarmCommand.Execute(null);
            simulationControlViewModel.ResetSimulationStepsAlarmCommand.Execute(null);
            Assert.Equal(TimeSpan.MaxValue, simulationControlViewModel.ModelTimeToPause);
            Assert.Equal(ulong.MaxValue, simulationControlViewModel.SimulationStepsToPause);
            simulationControlViewModel.SimulationStepsToPauseToSet = 30;
            simulationControlViewModel.ApplySimulationStepsAlarmCommand.Execute(null);
            simulationControlViewModel.ForwardCommand.Execute(null);
            TestModel.WaitFor(() => simulation.SimulationState == SimulationState.SimulationPaused);
            // A step alarm set again to 30 pauses the run at step 30.
            Assert.Equal(30ul, simulationControlViewModel.SimulationSteps);

            simulationControlViewModel.IsMaxSimulationSpeed = false;
            simulationControlViewModel.RestartCommand.Execute(null);
            Assert.True(simulationControlViewModel.PauseCommand.CanExecute(null));
            simulationControlViewModel.PauseCommand.Execute(null);
            Assert.Equal(SimulationState.SimulationPaused, simulation.SimulationState);
            // Restart starts again from step 0, so the run has taken at most one step by the time
            // Pause runs.
            Assert.InRange(simulationControlViewModel.SimulationSteps, 0ul, 1ul);
            Assert.True(simulationControlViewModel.ForwardCommand.CanExecute(null));
        }

        [Fact]
        public void Speed_changes_and_going_back_to_construction_stops_the_run_and_ends_the_building_mode()
        {
            var mainViewModel = Start();
            mainViewModel.ConstructionViewModel.CurrentBuildingMode = BuildingMode.Lane;
            var simulationControlViewModel = EnterSimulation(mainViewModel);
            // The custom speed starts at 1.
            Assert.Equal(1, simulationControlViewModel.CustomSimulationSpeed);

            simulationControlViewModel.FasterCommand.Execute(null);
            simulationControlViewModel.FasterCommand.Execute(null);
            // Faster doubles the speed, 1 to 2 to 4, and Slower halves it back to 2.
            Assert.Equal(4, simulationControlViewModel.SimulationSpeed);
            simulationControlViewModel.SlowerCommand.Execute(null);
            Assert.Equal(2, simulationControlViewModel.SimulationSpeed);
            // The custom speed box follows the speed that Faster and Slower set.
            Assert.Equal(2, simulationControlViewModel.CustomSimulationSpeed);
            simulationControlViewModel.CustomSimulationSpeed = 50;
            simulationControlViewModel.CustomSimulationSpeedCommand.Execute(null);
            Assert.Equal(50, simulationControlViewModel.CellularTopology.Simulation.SimulationSpeed);
            simulationControlViewModel.IsMaxSimulationSpeed = true;
            // At max speed Faster is unavailable, and the simulation itself runs at max speed.
            Assert.False(simulationControlViewModel.FasterCommand.CanExecute(null));
            Assert.True(simulationControlViewModel.CellularTopology.Simulation.IsMaxSimulationSpeed);

            simulationControlViewModel.ForwardCommand.Execute(null);
            simulationControlViewModel.SwitchToConstructionModeCommand.Execute(null);
            Assert.Same(mainViewModel.ConstructionViewModel, mainViewModel.CurrentTopPanelViewModel);
            // Going back to construction stopped the run.
            Assert.Equal(SimulationState.SimulationStopped, simulationControlViewModel.CellularTopology.Simulation.SimulationState);
            // The canvas gets back the building mode chosen in construction, here Lane.
            Assert.Equal(mainViewModel.ConstructionViewModel.CurrentBuildingMode, mainViewModel.CanvasViewModel.BuildingMode);

            // A rebuilt simulation keeps the max speed that stays ticked.
            mainViewModel.GetParametersViewModel().OkCommand.Execute(null);
            // The max speed box stays ticked and applies to the simulation built by OK.
            Assert.True(simulationControlViewModel.CellularTopology.Simulation.IsMaxSimulationSpeed);
        }
    }
}
