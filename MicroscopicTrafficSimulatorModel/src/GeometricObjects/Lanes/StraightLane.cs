/*
 * Places points along the straight segment from the start node toward the end node, at whole
 * multiples of the cell length.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Microscopic_Traffic_Simulator___Model.GeometricObjects.Lanes
{
    [Serializable]
    public class StraightLane : Lane
    {
        public StraightLane(Point startLocation, Point endLocation) : base(startLocation, endLocation) { }

        public override IEnumerable<Point> LanePoints(double cellLength)
        {
            Vector direction = EndNode.Location - StartNode.Location;
            double length = direction.Length;
            direction.Normalize();
            // For a length of 12 and a cell length of 5, this yields distances 0, 5 and 10. The
            // end node is yielded only when the length is an exact multiple.
            for (double distance = 0; distance <= length; distance += cellLength)
                yield return StartNode.Location + direction * distance;
        }
    }
}
