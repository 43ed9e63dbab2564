/*
 * Connects the main window's controls, the view models and the canvas renderers. The zoom slider
 * drives the canvas zoomer, and setting the DataContext subscribes to the view model's events and
 * commands so the renderers follow topology changes, panel switches and simulation commands. Each
 * WPF frame redraws the traffic while the simulation panel is current and the simulation runs. The
 * view model decides whether the window may close.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

using Microscopic_Traffic_Simulator.Renderers;
using Microscopic_Traffic_Simulator.ViewModels;
using Microscopic_Traffic_Simulator___Model.SimulationControl;

namespace Microscopic_Traffic_Simulator.Views.MainWindowView
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml. Joins the view models to the renderers of the canvas.
  /// </summary>
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Set only when the DataContext changes and null until then, which the per-frame handler
    /// checks before using it.
    /// </summary>
    MainViewModel viewModel;

    public MainWindow()
    {
      InitializeComponent();

      // The slider's new value goes straight to the zoomer, which turns it into pixels per metre
      // for every layer.
      bottomPanelUserControl.zoomSlider.ValueChanged += (sender, e) => canvasUserControl.Zoomer.Zoom(e.NewValue);
      // CompositionTarget.Rendering is raised once per WPF frame, so traffic drawing follows the
      // display's frame rate rather than the simulation's steps.
      CompositionTarget.Rendering += CompositionTarget_Rendering;
      DataContextChanged += MainWindow_DataContextChanged;
      // Setting Cancel to true keeps the window open.
      Closing += (sender, e) => e.Cancel = !viewModel.CanBeClosed();
    }

    private void MainWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // The DataContext must be a MainViewModel, or this cast throws.
      viewModel = (MainViewModel)DataContext;
      viewModel.AnotherTopologyInitializedOrOpened += viewModel_AnotherTopologyInitializedOrOpened;
      viewModel.PropertyChanged += viewModel_PropertyChanged;
      viewModel.ConstructionViewModel.PropertyChanged += (s, args) =>
        {
          // Property names are matched as strings, so renaming CurrentLaneType in the view model
          // would silently stop the previewer from updating.
          if (args.PropertyName == "CurrentLaneType")
            canvasUserControl.RoadPreviewer.LaneTypeWasChanged();
        };

      // The renderer follows the simulation commands once the model has carried them out.
      var simulationTrafficRenderer = canvasUserControl.SimulationTrafficRenderer;
      // Each command is cast to ObservableRelayCommand to reach CommandExecuted; a command of
      // another type would make the cast throw.
      var simulationControlViewModel = viewModel.SimulationControlViewModel;
      ((ObservableRelayCommand)simulationControlViewModel.ForwardCommand).CommandExecuted += (s, args) => simulationTrafficRenderer.Run();
      ((ObservableRelayCommand)simulationControlViewModel.ForwardStepCommand).CommandExecuted += (s, args) => simulationTrafficRenderer.StepForward();
      ((ObservableRelayCommand)simulationControlViewModel.PauseCommand).CommandExecuted += (s, args) => simulationTrafficRenderer.Pause();
      ((ObservableRelayCommand)simulationControlViewModel.StopCommand).CommandExecuted += (s, args) => simulationTrafficRenderer.Stop();
      ((ObservableRelayCommand)simulationControlViewModel.RestartCommand).CommandExecuted += (s, args) =>
        {
          // Restart is shown as Stop followed by Run, so the renderer resets its state before
          // running again.
          simulationTrafficRenderer.Stop();
          simulationTrafficRenderer.Run();
        };
    }

    private void viewModel_AnotherTopologyInitializedOrOpened(object sender, EventArgs e)
    {
      // A new topology clears any road preview, hands the generator marks the new lanes and
      // redraws the topology layer.
      canvasUserControl.RoadPreviewer.ClearPreviewOfBuildingOfAnyRoads();
      canvasUserControl.GeneratorPossibleLocationsRenderer.Lanes = viewModel.CanvasViewModel.GeometricTopology.Lanes;
      canvasUserControl.TopologyRenderer.GeometricTopology = viewModel.CanvasViewModel.GeometricTopology;
      canvasUserControl.TopologyRenderer.RenderTopology();
    }

    /// <summary>
    /// The traffic renderer draws the cellular topology while the simulation panel is shown.
    /// </summary>
    private void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "CurrentTopPanelViewModel")
      {
        var simulationTrafficRenderer = canvasUserControl.SimulationTrafficRenderer;
        // The renderer is always detached from the old cellular topology first; it is attached
        // again only when the simulation panel becomes current, and otherwise its CellularTopology
        // stays null.
        simulationTrafficRenderer.DetachEventHandlerFromCellularTopology();
        simulationTrafficRenderer.CellularTopology = null;
        if (viewModel.CurrentTopPanelViewModel == viewModel.SimulationControlViewModel)
        {
          simulationTrafficRenderer.CellularTopology = viewModel.CanvasViewModel.CellularTopology;
          simulationTrafficRenderer.AttachEventHandlerFromCellularTopology();
        }
      }
    }

    /// <summary>
    /// Draws the cars every frame while the simulation runs.
    /// </summary>
    private void CompositionTarget_Rendering(object sender, EventArgs e)
    {
      if (viewModel != null && viewModel.CurrentTopPanelViewModel == viewModel.SimulationControlViewModel)
      {
        var simulation = viewModel.CanvasViewModel.CellularTopology.Simulation;
        // At maximum simulation speed the cars are drawn at their current cells only; otherwise
        // they slide from their previous cells.
        if (simulation.SimulationState == SimulationState.SimulationRunning)
          canvasUserControl.SimulationTrafficRenderer.RenderSimulationTraffic(
            simulation.IsMaxSimulationSpeed ? Rendering.Single : Rendering.Continuous);
      }
    }

    private void ParametersButton_Click(object sender, RoutedEventArgs e)
    {
      // The dialog is modal and gets a fresh parameters view model from the main view model as its
      // DataContext.
      new ParametersWindow() { Owner = this, DataContext = viewModel.GetParametersViewModel() }.ShowDialog();
    }
  }
}
