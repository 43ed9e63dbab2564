/*
 * Maps between world coordinates in meters and canvas pixels for a renderer that draws into one
 * DrawingVisual. The mapping is the scale pixelsPerMeter plus referenceViewPoint, the world point
 * shown at the canvas origin. Zooming and panning change these two values and then call the
 * abstract Render with the current mouse position.
 */
using System.Windows;
using System.Windows.Media;

namespace Microscopic_Traffic_Simulator.Renderers
{
    abstract class VisualCanvasRenderer
    {
        protected DrawingVisual visual;

        protected VisualCanvasRenderer(DrawingVisual visual)
        {
            this.visual = visual;
        }

        private Point referenceViewPoint = new Point(0, 0);
        private double pixelsPerMeter = 1;
        protected double PixelsPerMeter { get { return pixelsPerMeter; } }

        internal void ChangeZoom(double newPixelsPerMeter, Point zoomPoint)
        {
            Vector deltaZoomPoint = zoomPoint - new Point(0, 0);
            // Keeps the world point under zoomPoint fixed. For example, zooming from 1 to 2 pixels
            // per meter at canvas (100,0) with reference (0,0) moves the reference to (50,0), and
            // world x 100 still maps to pixel 100.
            referenceViewPoint = (deltaZoomPoint) / pixelsPerMeter
                + referenceViewPoint
                - (deltaZoomPoint) / newPixelsPerMeter;
            this.pixelsPerMeter = newPixelsPerMeter;
            this.Render(zoomPoint);
        }

        protected abstract void Render(Point currentMouseLocation);

        protected Point TransformRealWorldPoint(Point point)
        {
            return (point - referenceViewPoint)
                * pixelsPerMeter + new Point(0, 0);
        }

        protected Point TransformCanvasPoint(Point point)
        {
            return (point - new Point(0, 0)) / pixelsPerMeter
                + referenceViewPoint;
        }

        private Point? lastMouseLocationOfCanvasMove = null;

        internal void PushNewMouseLocationOfCanvasMove(Point mouseLocationOnCanvas)
        {
            if (lastMouseLocationOfCanvasMove.HasValue)
            {
                // Dragging the mouse right moves the reference left, so the scene follows the
                // cursor. The first call after ResetCanvasMove only records the position.
                referenceViewPoint += (lastMouseLocationOfCanvasMove.Value
                    - mouseLocationOnCanvas) / pixelsPerMeter;
                Render(mouseLocationOnCanvas);
            }
            lastMouseLocationOfCanvasMove = mouseLocationOnCanvas;
        }

        internal void ResetCanvasMove()
        {
            lastMouseLocationOfCanvasMove = null;
        }
    }
}
