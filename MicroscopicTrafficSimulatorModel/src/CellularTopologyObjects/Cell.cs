using System.Windows;
using Microscopic_Traffic_Simulator___Model.TrafficObjects;

namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects
{
	/*Each lane consists of cells. Type of an element that car objects
     *traverse and walker objects crawl.*/
	public class Cell
	{
		/*Data structures*/
		private Point location;
		private Vector normalizedDirectionVector;
		private Car car;
		private Cell previousCell, followingCell;
		private Sensor sensor;

		/*Getters and setters*/
		public Point Location { get { return location; } }
		/// <summary>
		/// Set by the builder towards the next cell's location, normalized to unit length. The
		/// last cell of a lane has the direction of the cell before it.
		/// </summary>
		public Vector NormalizedDirectionVector
		{
			get { return normalizedDirectionVector; }
			set { normalizedDirectionVector = value; }
		}
		/// <summary>
		/// At most one car per cell. Null means the cell is free.
		/// </summary>
		internal Car Car { get { return car; } set { car = value; } }
		public Cell PreviousCell { get { return previousCell; } set { previousCell = value; } }
		/// <summary>
		/// Null at the end of a lane, which the walkers treat as outside the topology.
		/// </summary>
		public Cell FollowingCell { get { return followingCell; } set { followingCell = value; } }
		internal Sensor Sensor { get { return sensor; } set { sensor = value; } }

		/*Constructor*/
		internal Cell(Point location)
		{
			this.location = location;
		}
	}
}
