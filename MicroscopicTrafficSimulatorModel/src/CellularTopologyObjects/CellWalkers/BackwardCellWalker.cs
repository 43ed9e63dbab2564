using System.Collections.Generic;

namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.CellWalkers
{
    //Walks from the cell towards the start of the lane.
    internal class BackwardCellWalker : CellWalker
    {
        internal BackwardCellWalker(Cell cell) : base(cell) { }

        internal override IEnumerable<Cell> GetNext()
        {
            for (Cell current = cell; current != null; current = current.PreviousCell)
                yield return current;
        }
    }
}
