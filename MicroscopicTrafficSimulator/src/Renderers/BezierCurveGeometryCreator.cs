/*
 * Builds a frozen cubic Bézier path from a start point to an end point, bent by two control
 * points, for drawing on a DrawingContext.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Microscopic_Traffic_Simulator.Renderers
{
    class BezierCurveGeometryCreator
    {
        internal PathGeometry GetBezierCurveGeometry(Point point1
                                                     , Point point2
                                                     , Point controlPoint1
                                                     , Point controlPoint2)
        {
            // The segment is stroked and runs to point2 by way of both control points. The figure
            // starts at point1 and is left open, so it is not filled or closed back.
            var segment = new BezierSegment(controlPoint1
                , controlPoint2
                , point2
                , true);
            var figure = new PathFigure(point1
                , new List<PathSegment> { segment }
                , false);
            // Freezing makes the figure and geometry read-only.
            figure.Freeze();
            var geometry = new PathGeometry(new List<PathFigure> { figure });
            geometry.Freeze();
            return geometry;
        }
    }
}
