/*
 * An inner node that carries one Sensor, which is given at creation and cannot be replaced.
 */
using System;
using Microscopic_Traffic_Simulator___Model.TrafficObjects;

namespace Microscopic_Traffic_Simulator___Model.GeometricObjects.Nodes
{
    [Serializable]
    public class SensorNode : InnerNode
    {
        private Sensor sensor;

        public Sensor Sensor { get { return sensor; } }

        internal SensorNode(Sensor sensor)
        {
            this.sensor = sensor;
        }
    }
}
