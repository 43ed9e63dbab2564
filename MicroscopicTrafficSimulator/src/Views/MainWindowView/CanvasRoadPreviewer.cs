/*
 * Manages the preview of a lane while it is being drawn. It picks one of the lane-building
 * renderers by the canvas view model's current lane type and passes mouse clicks, drags and moves
 * to it. Once the renderer reports a complete lane, it asks the view model to build a straight or
 * Bezier lane from the renderer's world points and redraws the topology. SetCanvasViewModel must
 * be called before LaneTypeWasChanged or any mouse handler, since they all read canvasViewModel.
 */
using System.Collections.Generic;
using System.Windows;

using Microscopic_Traffic_Simulator.Renderers;
using Microscopic_Traffic_Simulator.ViewModels;

namespace Microscopic_Traffic_Simulator.Views.MainWindowView
{
  internal class CanvasRoadPreviewer
  {
    LaneBuildingRenderer currentLaneBuildingRenderer;
    Dictionary<LaneType, LaneBuildingRenderer> laneTypeToRenderer;
    TopologyRenderer topologyRenderer;
    CanvasViewModel canvasViewModel;
    LaneType previousLaneType;

    internal CanvasRoadPreviewer(Dictionary<LaneType, LaneBuildingRenderer> laneTypeToRenderer, TopologyRenderer topologyRenderer)
    {
      this.laneTypeToRenderer = laneTypeToRenderer;
      this.topologyRenderer = topologyRenderer;

      // previousLaneType still holds its default enum value, so the first renderer chosen is the
      // dictionary entry for that value.
      currentLaneBuildingRenderer = laneTypeToRenderer[previousLaneType];
    }

    /// <summary>
    /// Acts only when the lane type has really changed. The new type's renderer is handed the
    /// previous renderer through TransferPoints, becomes current, then every other renderer's
    /// preview is cleared before the new one draws.
    /// </summary>
    internal void LaneTypeWasChanged()
    {
      if (previousLaneType != canvasViewModel.CurrentLaneType)
      {
        foreach (var i in laneTypeToRenderer)
        {
          if (i.Key == canvasViewModel.CurrentLaneType)
          {
            laneTypeToRenderer[canvasViewModel.CurrentLaneType].TransferPoints(currentLaneBuildingRenderer);
          }
        }
        
        currentLaneBuildingRenderer = laneTypeToRenderer[canvasViewModel.CurrentLaneType];

        foreach (var i in laneTypeToRenderer)
        {
          if (i.Key != canvasViewModel.CurrentLaneType)
          {
            i.Value.ResetRendererAndClearAnyPreview();
          }
        }

        currentLaneBuildingRenderer.RenderBuildingLane();

        previousLaneType = canvasViewModel.CurrentLaneType;
      }
    }

    internal void ClearPreviewOfBuildingOfAnyRoads()
    {
      currentLaneBuildingRenderer.ResetRendererAndClearAnyPreview();
    }

    /// <summary>
    /// A release handles three cases: it ends a point drag; it commits a finished lane and then
    /// clears the preview and redraws the topology; otherwise it adds the clicked point to the lane
    /// being defined.
    /// </summary>
    internal void MouseLeftButtonUp(Point cursorCanvasLocation)
    {
      if (currentLaneBuildingRenderer.IsSomePointBeingDragged)
      {
        currentLaneBuildingRenderer.ResetDraggingOfPoint();
      }
      else if (currentLaneBuildingRenderer.IsLaneDefined)
      {
        if (canvasViewModel.CurrentLaneType == LaneType.Straight)
        {
          canvasViewModel.BuildNewStraightLane(currentLaneBuildingRenderer.StartWorldPoint.Value, currentLaneBuildingRenderer.EndWorldPoint.Value);
        }
        else if (canvasViewModel.CurrentLaneType == LaneType.Bezier)
        {
          // The Bezier case needs the two control points, which only the Bezier renderer exposes.
          var bezierRenderer = currentLaneBuildingRenderer as BezierLaneBuildingRenderer;
          canvasViewModel.BuildNewBezierLane(bezierRenderer.StartWorldPoint.Value, bezierRenderer.FirstWorldControlPoint.Value, bezierRenderer.SecondWorldControlPoint.Value, bezierRenderer.EndWorldPoint.Value);
        }

        currentLaneBuildingRenderer.ResetRendererAndClearAnyPreview();
        topologyRenderer.RenderTopology();
      }
      else
      {
        currentLaneBuildingRenderer.SetPoint(cursorCanvasLocation);
      }
    }

    /// <summary>
    /// A press can start dragging only once the lane is fully defined; before that, points are
    /// placed on release instead.
    /// </summary>
    internal void MouseLeftButtonDown(Point cursorCanvasLocation)
    {
      if (currentLaneBuildingRenderer.IsLaneDefined)
      {
        currentLaneBuildingRenderer.InitializeDraggingModeOfAPointIfAnyIsNear(cursorCanvasLocation);
      }
    }

    internal void RenderBuildingLane(Point cursorCanvasLocation)
    {
      currentLaneBuildingRenderer.RenderBuildingLane(cursorCanvasLocation);
    }

    internal void MovePointOfLaneIfCursorIsNear(Point cursorCanvasLocation)
    {
      if (currentLaneBuildingRenderer.IsLaneDefined)
      {
        currentLaneBuildingRenderer.MovePointOfLane(cursorCanvasLocation);
      }
    }

    internal void SetCanvasViewModel(CanvasViewModel canvasViewModel)
    {
      this.canvasViewModel = canvasViewModel;
    }
  }
}
