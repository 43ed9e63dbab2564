using System.Collections.Generic;

namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.CellWalkers
{
    //Always yields the given number of cells; a null stands for each step past the end of the lane.
    internal class LimitedMinimumStepsCellWalker : CellWalker
    {
        private LimitedStepsCellWalker limitedStepsCellWalker;
        private int steps;
        private Cell lastCell;

        //The last real cell walked, null when there was none
        internal Cell LastCell { get { return lastCell; } }

        internal LimitedMinimumStepsCellWalker(CellWalker cellWalker, int steps) : base(null)
        {
            limitedStepsCellWalker = new LimitedStepsCellWalker(cellWalker, steps);
            this.steps = steps;
        }

        internal override IEnumerable<Cell> GetNext()
        {
            lastCell = null;
            foreach (Cell nextCell in limitedStepsCellWalker.GetNext())
            {
                lastCell = nextCell;
                yield return nextCell;
            }
            for (int i = limitedStepsCellWalker.CellsWalked; i < steps; i++)
                yield return null;
        }
    }
}
