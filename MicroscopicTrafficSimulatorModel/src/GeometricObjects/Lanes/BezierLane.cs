/*
 * Gives a lane shaped as a cubic Bezier curve from its start node through two control points to
 * its end node. LanePoints samples the curve through PointOnCurve and spaces the points evenly by
 * distance along the curve.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Microscopic_Traffic_Simulator___Model.GeometricObjects.Lanes
{
    /*Lane along a cubic Bezier curve*/
    [Serializable]
    public class BezierLane : Lane
    {
        /// <summary>
        /// Number of straight pieces that approximate the curve per cell length of its control
        /// polygon.
        /// </summary>
        private const int PiecesPerCell = 10;

        private Point firstControlLocation;
        private Point secondControlLocation;

        public Point FirstControlLocation { get { return firstControlLocation; } }
        public Point SecondControlLocation { get { return secondControlLocation; } }

        public BezierLane(Point startLocation, Point firstControlLocation, Point secondControlLocation, Point endLocation)
            : base(startLocation, endLocation)
        {
            this.firstControlLocation = firstControlLocation;
            this.secondControlLocation = secondControlLocation;
        }

        /// <summary>
        /// Cubic Bernstein form: t = 0 gives the start node and t = 1 gives the end node.
        /// </summary>
        private Point PointOnCurve(double t)
        {
            double u = 1 - t;
            return new Point(
                u * u * u * StartNode.Location.X + 3 * u * u * t * firstControlLocation.X
                    + 3 * u * t * t * secondControlLocation.X + t * t * t * EndNode.Location.X,
                u * u * u * StartNode.Location.Y + 3 * u * u * t * firstControlLocation.Y
                    + 3 * u * t * t * secondControlLocation.Y + t * t * t * EndNode.Location.Y);
        }

        /// <summary>
        /// Walks the curve in short straight pieces and puts a point wherever the distance walked
        /// along them reaches the next multiple of the cell length.
        /// </summary>
        public override IEnumerable<Point> LanePoints(double cellLength)
        {
            double polygonLength = (firstControlLocation - StartNode.Location).Length
                + (secondControlLocation - firstControlLocation).Length
                + (EndNode.Location - secondControlLocation).Length;
            // The control polygon is never shorter than the curve, so scaling by it keeps the
            // pieces short. For example, a polygon of length 25 with cell length 5 gives ceil(25 /
            // 5 * 10) = 50 pieces. Max keeps at least one piece when the polygon has zero length.
            int pieces = Math.Max(1, (int)Math.Ceiling(polygonLength / cellLength * PiecesPerCell));

            Point previousPoint = StartNode.Location;
            double walked = 0;
            double nextPointDistance = 0;
            yield return previousPoint;
            // The start node has been yielded, so the next point is one cell length further on.
            nextPointDistance += cellLength;
            for (int i = 1; i <= pieces; i++)
            {
                Point point = PointOnCurve((double)i / pieces);
                double pieceLength = (point - previousPoint).Length;
                // A piece may span several cell boundaries, so one piece can yield more than one
                // point. After each piece nextPointDistance stays beyond walked, so a zero-length
                // piece never enters this loop and never divides by zero. The last point lies less
                // than one cell length before the end node.
                while (walked + pieceLength >= nextPointDistance)
                {
                    yield return previousPoint + (point - previousPoint) * ((nextPointDistance - walked) / pieceLength);
                    nextPointDistance += cellLength;
                }
                walked += pieceLength;
                previousPoint = point;
            }
        }
    }
}
