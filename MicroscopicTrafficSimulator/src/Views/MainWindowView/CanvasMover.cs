/*
 * Pans the canvas by forwarding each mouse position during a right-button drag to every renderer
 * it was given, and resets their pan tracking when the drag ends.
 */
using System.Collections.Generic;
using System.Windows;

using Microscopic_Traffic_Simulator.Renderers;

namespace Microscopic_Traffic_Simulator.Views.MainWindowView
{
  internal class CanvasMover
  {
    List<VisualCanvasRenderer> renderers;

    internal CanvasMover(List<VisualCanvasRenderer> renderers)
    {
      this.renderers = renderers;
    }

    internal void ResetLastMousePositionToRenderersForMovingCanvas()
    {
      renderers.ForEach((i) => i.ResetCanvasMove());
    }

    internal void SetLastMousePositionToRenderersForMovingCanvas(Point currentMouseLocationOnCanvas)
    {
      renderers.ForEach((i) => i.PushNewMouseLocationOfCanvasMove(currentMouseLocationOnCanvas));
    }
  }
}
