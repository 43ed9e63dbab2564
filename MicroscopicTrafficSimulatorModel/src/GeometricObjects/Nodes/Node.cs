/*
 * Marks the start or end of a lane at a fixed location, and can optionally carry a Generator.
 */
using System;
using System.Windows;
using Microscopic_Traffic_Simulator___Model.TrafficObjects;

namespace Microscopic_Traffic_Simulator___Model.GeometricObjects.Nodes
{
    /*Start or end of a lane*/
    [Serializable]
    public class Node
    {
        private Point location;
        private Generator generator;

        public Point Location { get { return location; } }
        public Generator Generator { get { return generator; } set { generator = value; } }
        /// <summary>
        /// True only while Generator has been set to a non-null value.
        /// </summary>
        public bool ContainsGenerator { get { return generator != null; } }

        /// <summary>
        /// Internal, so Lane creates these nodes from its start and end locations.
        /// </summary>
        internal Node(Point location)
        {
            this.location = location;
        }
    }
}
