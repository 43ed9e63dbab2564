/*
 * Caps another walker at a number of cells and counts how many it yielded, so
 * LimitedMinimumStepsCellWalker can pad the remaining steps with nulls.
 */
using System.Collections.Generic;

namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.CellWalkers
{
    //Yields at most the given number of cells of another walker.
    internal class LimitedStepsCellWalker : CellWalker
    {
        private CellWalker cellWalker;
        private int steps;
        private int cellsWalked;

        //Number of cells yielded so far
        internal int CellsWalked { get { return cellsWalked; } }

        internal LimitedStepsCellWalker(CellWalker cellWalker, int steps) : base(null)
        {
            this.cellWalker = cellWalker;
            this.steps = steps;
        }

        internal override IEnumerable<Cell> GetNext()
        {
            // Reset on each enumeration, so CellsWalked counts only the latest walk and is final
            // once that walk ends.
            cellsWalked = 0;
            // Zero or negative steps yield no cell and leave CellsWalked at 0.
            if (steps <= 0)
                yield break;
            foreach (Cell nextCell in cellWalker.GetNext())
            {
                cellsWalked++;
                yield return nextCell;
                // Checked after the yield, so with steps 3 the walk stops after the third cell
                // without asking the inner walker for a fourth.
                if (cellsWalked == steps)
                    yield break;
            }
        }
    }
}
