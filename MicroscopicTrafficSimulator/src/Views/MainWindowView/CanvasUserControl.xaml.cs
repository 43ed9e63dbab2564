/*
 * Code-behind for the topology canvas. The constructor gives each renderer its own visual on
 * topologyCanvas and puts all of them in one list, which the mover and zoomer share so that
 * panning and zooming affect every layer. The two lane-building renderers are handed to the road
 * previewer by lane type. Mouse events are routed by button state and by the view model's building
 * mode: the right button pans, the left button places or drags lane points or places generators,
 * and plain moves update the previews. The view model is read from DataContext, so the wiring in
 * Loaded must happen before any mouse handler uses it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using Microscopic_Traffic_Simulator.Renderers;
using Microscopic_Traffic_Simulator.ViewModels;

namespace Microscopic_Traffic_Simulator.Views.MainWindowView
{
  /// <summary>
  /// Interaction logic for CanvasUserControl.xaml
  /// </summary>
  public partial class CanvasUserControl
  {
    TopologyRenderer topologyRenderer;
    SimulationTrafficRenderer simulationTrafficRenderer;
    LaneBuildingRenderer straightLaneBuildingRenderer;
    BezierLaneBuildingRenderer bezierLaneBuildingRenderer;
    CanvasMover mover;
    CanvasZoomer zoomer;
    CanvasRoadPreviewer roadPreviewer;
    GeneratorPossibleLocationsRenderer generatorPossibleLocationsRenderer;

    internal TopologyRenderer TopologyRenderer
    {
      get { return topologyRenderer; }
    }

    internal SimulationTrafficRenderer SimulationTrafficRenderer
    {
      get { return simulationTrafficRenderer; }
    }

    internal LaneBuildingRenderer StraightLaneBuildingRenderer
    {
      get { return straightLaneBuildingRenderer; }
    }

    internal BezierLaneBuildingRenderer BezierLaneBuildingRenderer
    {
      get { return bezierLaneBuildingRenderer; }
    }

    /// <summary>
    /// Null if DataContext is not a CanvasViewModel; the handlers below assume it is one.
    /// </summary>
    CanvasViewModel CanvasViewModel
    {
      get
      {
        return DataContext as CanvasViewModel;
      }
    }

    internal CanvasMover Mover
    {
      get { return mover; }
    }

    internal CanvasZoomer Zoomer
    {
      get { return zoomer; }
    }

    internal CanvasRoadPreviewer RoadPreviewer
    {
      get { return roadPreviewer; }
    }

    internal GeneratorPossibleLocationsRenderer GeneratorPossibleLocationsRenderer
    {
      get { return generatorPossibleLocationsRenderer; }
    }

    public CanvasUserControl()
    {
      InitializeComponent();

      // Each renderer is added to the list right after it is created, so later renderers are added
      // after earlier ones.
      var renderers = new List<VisualCanvasRenderer>();

      topologyRenderer = new TopologyRenderer(topologyCanvas.CreateNewVisual());
      renderers.Add(topologyRenderer);

      simulationTrafficRenderer = new SimulationTrafficRenderer(topologyCanvas.CreateNewVisual());
      renderers.Add(simulationTrafficRenderer);

      straightLaneBuildingRenderer = new LaneBuildingRenderer(topologyCanvas.CreateNewVisual());
      renderers.Add(straightLaneBuildingRenderer);
      
      bezierLaneBuildingRenderer = new BezierLaneBuildingRenderer(topologyCanvas.CreateNewVisual());
      renderers.Add(bezierLaneBuildingRenderer);

      generatorPossibleLocationsRenderer = new GeneratorPossibleLocationsRenderer(topologyCanvas.CreateNewVisual());
      renderers.Add(generatorPossibleLocationsRenderer);

      mover = new CanvasMover(renderers);
      zoomer = new CanvasZoomer(renderers);
      roadPreviewer = new CanvasRoadPreviewer(new Dictionary<LaneType, LaneBuildingRenderer>()
        {
            { LaneType.Straight, straightLaneBuildingRenderer },
            { LaneType.Bezier, bezierLaneBuildingRenderer }
        }, 
        topologyRenderer);
    }

    /// <summary>
    /// Skipped in the designer, where no view model is present. The previewer needs the view model
    /// before LaneTypeWasChanged, which reads the current lane type from it.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      if (!DesignerProperties.GetIsInDesignMode(this))
      {
        roadPreviewer.SetCanvasViewModel(CanvasViewModel);
        roadPreviewer.LaneTypeWasChanged();

        generatorPossibleLocationsRenderer.Lanes = CanvasViewModel.GeometricTopology.Lanes;

        // Hooked on the window, so Escape clears the preview even when the canvas does not have
        // keyboard focus.
        Window.GetWindow(this).KeyDown += CanvasUserControl_KeyDown;
        
        topologyRenderer.GeometricTopology = CanvasViewModel.GeometricTopology;
        topologyRenderer.RenderTopology();
      }
    }

    private void CanvasUserControl_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      {
        roadPreviewer.ClearPreviewOfBuildingOfAnyRoads();
      }
    }

    private void topologyCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      var cursorCanvasLocation = e.GetPosition(topologyCanvas);

      if (CanvasViewModel.BuildingMode == BuildingMode.Lane)
      {
        roadPreviewer.MouseLeftButtonUp(cursorCanvasLocation);
      }
      else if (CanvasViewModel.BuildingMode == BuildingMode.Generator)
      {
        // A non-null result is the lane under the cursor that may receive a generator. After the
        // generator is created, the MouseMove call re-runs the hover logic at the same position so
        // the highlight reflects the new topology.
        var possibleLane = generatorPossibleLocationsRenderer.MouseLeftButtonUp();
        if (possibleLane != null)
        {
          CanvasViewModel.CreateGeneratorForLane(possibleLane);
          topologyRenderer.RenderTopology();
          generatorPossibleLocationsRenderer.MouseMove(e.GetPosition(topologyCanvas));
        }
      }
    }

    private void topologyCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      var cursorCanvasLocation = e.GetPosition(topologyCanvas);

      if (CanvasViewModel.BuildingMode == BuildingMode.Lane)
      {
        roadPreviewer.MouseLeftButtonDown(cursorCanvasLocation);
      }
    }

    private void topologyCanvas_MouseMove(object sender, MouseEventArgs e)
    {
      var currentMouseLocationOnCanvas = e.GetPosition(topologyCanvas);

      // The right button takes priority over the left. With neither button pressed, the pan
      // tracking is reset so the next right-drag starts fresh, and the preview follows the cursor.
      if (e.RightButton == MouseButtonState.Pressed)
      {
        mover.SetLastMousePositionToRenderersForMovingCanvas(currentMouseLocationOnCanvas);
      }
      else if (e.LeftButton == MouseButtonState.Pressed)
      {
        if (CanvasViewModel.BuildingMode == BuildingMode.Lane)
        {
          roadPreviewer.MovePointOfLaneIfCursorIsNear(currentMouseLocationOnCanvas);
        }
      }
      else
      {
        mover.ResetLastMousePositionToRenderersForMovingCanvas();

        if (CanvasViewModel.BuildingMode == BuildingMode.Lane)
        {
          roadPreviewer.RenderBuildingLane(currentMouseLocationOnCanvas);
        }
        else if (CanvasViewModel.BuildingMode == BuildingMode.Generator)
        {
          generatorPossibleLocationsRenderer.MouseMove(currentMouseLocationOnCanvas);
        }
      }
    }

    /// <summary>
    /// The zoom point is stored before the slider changes, so it is in place when the new slider
    /// value is handled. Any delta that is not positive, including zero, lowers the slider by 1;
    /// for example, a delta of 120 raises it by 1.
    /// </summary>
    private void topologyCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
    {
      var zoomSlider = (Window.GetWindow(this) as MainWindow).bottomPanelUserControl.zoomSlider;

      var positionToZoom = e.GetPosition(topologyCanvas);
      zoomer.SetCurrentCursorPositionAsZoomPoint(positionToZoom);

      if (e.Delta > 0)
      {
        zoomSlider.Value += 1;
      }
      else
      {
        zoomSlider.Value -= 1;
      }
    }

    private void topologyCanvas_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      {
        roadPreviewer.ClearPreviewOfBuildingOfAnyRoads();
      }
    }

    /// <summary>
    /// Seeds the pan start position so the first MouseMove of the drag has a reference point.
    /// </summary>
    private void topologyCanvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      mover.SetLastMousePositionToRenderersForMovingCanvas(e.GetPosition(topologyCanvas));
    }
  }
}
