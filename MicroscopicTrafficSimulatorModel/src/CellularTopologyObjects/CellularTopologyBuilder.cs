/*
 * Turns each lane of the geometric topology into its own chain of cells, one cell per lane point
 * spaced by the cell length. Consecutive cells are linked both ways and given the unit direction
 * towards their successor. The lane's starting generator, if any, is attached to the first cell.
 * The sensor of the lane's first inner node is attached to the cell at index 100. Lanes are not
 * linked to each other here.
 */
using Microscopic_Traffic_Simulator___Model.GeometricObjects;
using Microscopic_Traffic_Simulator___Model.GeometricObjects.Lanes;
using Microscopic_Traffic_Simulator___Model.GeometricObjects.Nodes;
using Microscopic_Traffic_Simulator___Model.TrafficObjects;
using System.Windows;
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.GeneralParameters;

namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects
{
    //Converts the geometric topology to a cellular topology
    internal class CellularTopologyBuilder
    {
        //Initialized by the constructor
        private GeometricTopology geometricTopology;
        /// <summary>
        /// Supplies the cell length that sets the spacing of the lane points.
        /// </summary>
        private CellularTopologyParameters cellularTopologyParameters;

        internal CellularTopologyBuilder(GeometricTopology geometricTopology,
            CellularTopologyParameters cellularTopologyParameters)
        {
            this.geometricTopology = geometricTopology;
            this.cellularTopologyParameters = cellularTopologyParameters;
        }

        internal void Build()
        {
            foreach (Lane lane in geometricTopology.Lanes)
            {
                // Reset for each lane, so the first cell of a lane has no predecessor and lanes
                // are never chained together.
                Cell previousCell = null;
                int cnt = 0;
                foreach (Point point in lane.LanePoints(cellularTopologyParameters.P1_CellLength))
                {
                    var cell = new Cell(point);
                    if (previousCell == null)
                    {
                        // Only the first cell of a lane can receive the start node's generator.
                        if (lane.StartNode.ContainsGenerator)
                        {
                            Generator generator = lane.StartNode.Generator;
                            generator.ConnectedCell = cell;
                        }
                    }
                    else
                    {
                        // cnt counts the cells already created in this lane, so the sensor is
                        // placed on the 101st cell; a lane with 100 cells or fewer gets no sensor
                        // cell.
                        if (cnt == 100)
                        {
                            //Assumes that an inner node contains a sensor.
                            Sensor sensor = (lane.InnerNodes[0] as SensorNode).Sensor;
                            sensor.ConnectedCell = cell;
                            cell.Sensor = sensor;
                        }
                        // Links both directions, which the forward and backward cell walkers rely
                        // on.
                        previousCell.FollowingCell = cell;
                        cell.PreviousCell = previousCell;
                        // Each cell's direction is the unit vector towards its successor. The final
                        // cell of a lane keeps the direction of the cell before it.
                        Vector direction = cell.Location - previousCell.Location;
                        direction.Normalize();
                        previousCell.NormalizedDirectionVector = cell.NormalizedDirectionVector = direction;
                    }
                    previousCell = cell;
                    ++cnt;
                }
            }
        }
    }
}
