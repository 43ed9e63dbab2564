using Microscopic_Traffic_Simulator___Model.GeometricObjects.Lanes;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Microscopic_Traffic_Simulator.Renderers
{
    /// <summary>
    /// Marks the lane starts where a generator can go, and fills the mark under the cursor.
    /// </summary>
    internal class GeneratorPossibleLocationsRenderer : VisualCanvasRenderer
    {
        private const double MarkRadius = 4;

        /// <summary>
        /// Must stay equal to MarkRadius squared, because the cursor is compared with squared
        /// pixel distances.
        /// </summary>
        private const double MarkRadiusSquared = 16;

        private Pen pen = new Pen(Brushes.Blue, 1);

        private Lane laneUnderCursor;

        /// <summary>
        /// Marks are drawn only in generator mode, from the first mouse move on.
        /// </summary>
        private bool areMarksShown;

        internal IEnumerable<Lane> Lanes { get; set; }

        internal GeneratorPossibleLocationsRenderer(DrawingVisual visual) : base(visual)
        {
            pen.Freeze();
        }

        protected override void Render(Point currentMouseLocation)
        {
            if (areMarksShown)
                MouseMove(currentMouseLocation);
        }

        internal void MouseMove(Point cursorCanvasLocation)
        {
            var possibleLanes = Lanes.Where(lane => !lane.StartNode.ContainsGenerator).ToList();
            laneUnderCursor = possibleLanes.FirstOrDefault(lane =>
                (TransformRealWorldPoint(lane.StartNode.Location) - cursorCanvasLocation).LengthSquared < MarkRadiusSquared);

            areMarksShown = true;
            using (DrawingContext dc = visual.RenderOpen())
            {
                foreach (var lane in possibleLanes)
                    dc.DrawEllipse(lane == laneUnderCursor ? Brushes.Blue : null, pen,
                        TransformRealWorldPoint(lane.StartNode.Location), MarkRadius, MarkRadius);
            }
        }

        /// <summary>
        /// Returns the lane whose start is under the cursor, or null.
        /// </summary>
        internal Lane MouseLeftButtonUp()
        {
            return laneUnderCursor;
        }
    }
}
