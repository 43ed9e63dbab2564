using System.Collections.Generic;

namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.CellWalkers
{
    //Walks from the cell towards the end of the lane.
    internal class ForwardCellWalker : CellWalker
    {
        internal ForwardCellWalker(Cell cell) : base(cell) { }

        internal override IEnumerable<Cell> GetNext()
        {
            for (Cell current = cell; current != null; current = current.FollowingCell)
                yield return current;
        }
    }
}
