using System;
using System.Collections.Generic;
using System.Windows;
using Microscopic_Traffic_Simulator___Model.GeometricObjects.Nodes;
using Microscopic_Traffic_Simulator___Model.TrafficObjects;

namespace Microscopic_Traffic_Simulator___Model.GeometricObjects.Lanes
{
    [Serializable]
    public abstract class Lane
    {
        private Node startNode;
        private Node endNode;
        private List<InnerNode> innerNodes;

        public Node StartNode { get { return startNode; } }
        public Node EndNode { get { return endNode; } }
        public List<InnerNode> InnerNodes { get { return innerNodes; } }

        protected Lane(Point startLocation, Point endLocation)
        {
            startNode = new Node(startLocation);
            endNode = new Node(endLocation);
            // Sensor records are read from and written to the working directory.
            innerNodes = new List<InnerNode>() { new SensorNode(new Sensor("sensorin.txt", "sensorout.txt")) };
        }

        /// <summary>
        /// Points one cell length apart along the lane, the first at the start node.
        /// </summary>
        public abstract IEnumerable<Point> LanePoints(double cellLength);
    }
}
