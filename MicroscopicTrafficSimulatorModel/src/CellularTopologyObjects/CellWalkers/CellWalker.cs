using System.Collections.Generic;

namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.CellWalkers
{
    //Used for traversing cells and processing them to achieve a certain goal.
    internal abstract class CellWalker
    {
        //Initialized by the constructor of a derived class
        protected Cell cell;

        /// <summary>
        /// Yields cells one at a time. A walker may yield null once it passes the end of a lane.
        /// </summary>
        internal abstract IEnumerable<Cell> GetNext();

        //The cell will be null when "walked outside the topology"
        internal CellWalker(Cell cell) { this.cell = cell; }
    }
}
