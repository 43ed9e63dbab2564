using System.Collections.Generic;
using System.Windows;

using Microscopic_Traffic_Simulator.Renderers;

namespace Microscopic_Traffic_Simulator.Views.MainWindowView
{
  /// <summary>
  /// Fans one zoom out to every renderer it was given, so all layers zoom together around the
  /// same point.
  /// </summary>
  internal class CanvasZoomer
  {
    List<VisualCanvasRenderer> renderers;
    ZoomValuesGenerator zoomValuesGenerator = new ZoomValuesGenerator();
    Point zoomPoint = new Point(0, 0);

    internal CanvasZoomer(List<VisualCanvasRenderer> renderers)
    {
      this.renderers = renderers;
    }

    internal void SetCurrentCursorPositionAsZoomPoint(Point currentCursorPosition)
    {
      zoomPoint = currentCursorPosition;
    }

    /// <summary>
    /// Takes the zoom slider's value, 0 to 100, where 50 is one pixel a metre.
    /// </summary>
    internal void Zoom(double zoomSliderValue)
    {
      double pixelsPerMeter = zoomValuesGenerator.GetYValue(zoomSliderValue);
      renderers.ForEach((i) => i.ChangeZoom(pixelsPerMeter, zoomPoint));
    }
  }
}
