using System.Collections.Generic;

namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.CellWalkers
{
    //Walks from the cell towards the start of the lane while the cells hold the car.
    internal class BackwardCarCellWalker : CellWalker
    {
        private Car car;

        internal BackwardCarCellWalker(Cell cell, Car car) : base(cell)
        {
            this.car = car;
        }

        internal override IEnumerable<Cell> GetNext()
        {
            for (Cell current = cell; current != null && current.Car == car; current = current.PreviousCell)
                yield return current;
        }
    }
}
