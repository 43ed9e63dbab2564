/*
 * Moves one car, four cells long, forward along linked cells using a stochastic speed rule.
 * PerformTransition picks a new speed from the current speed and the gap to the nearest car ahead.
 * It then marks the cells the front moves into with this car and returns the new front cell.
 * PrepareForNextSimulationStep must come next: it makes the new speed current and clears this
 * car's marks from the cells left behind.
 */
using System;
using Microscopic_Traffic_Simulator___Model.GeneralParameters;
namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects
{
    /*Manages and moves the computer-simulated cars through the cells*/
    public class Car
    {
        /*Data structures*/
        private int previousSpeed;
        private int currentSpeed;
        private int newSpeed;
        private int length;
        private Cell firstCell;
        /// <summary>
        /// Counts forward steps that landed outside the topology; once it reaches length, the car
        /// counts as gone.
        /// </summary>
        private int outside;
        private TransitionFunctionParameters parameters;
        private bool isRecordedBySensor;

        /*Getters and setters*/
        internal int PreviousSpeed { get { return previousSpeed; } }
        internal int CurrentSpeed { get { return currentSpeed; } }
        internal int NewSpeed { get { return newSpeed; } }
        public int Length { get { return length; } }
        internal bool IsStillInTopology { get { return outside < length; } }
        public int Outside { get { return outside; } }
        internal bool IsRecordedBySensor {
            get
            {
                // Read-once flag: the first read returns false and sets the flag, and every later
                // read returns true.
                var cached = isRecordedBySensor;
                if (!isRecordedBySensor)
                    isRecordedBySensor = true; //future calls will return true
                return cached;
            }
        }

        /*Constructor*/
        internal Car(Cell firstCell, int speed, TransitionFunctionParameters transitionFunctionParameters)
        {
            this.firstCell = firstCell;
            // Equal speeds give this car zero acceleration when cars behind it compute their gaps
            // during its first step.
            previousSpeed = currentSpeed = speed;
            parameters = transitionFunctionParameters;
            length = 4;
        }

        /*Transition function steps*/
        internal Cell PerformTransition(Random random)
        {
            ComputeNewSpeed(random);
            return SetToNextCells();
        }
        //Step 1: computing new speed
        private void ComputeNewSpeed(Random random)
        {
            newSpeed = currentSpeed;
            if (newSpeed < 30 && random.NextDouble() < parameters.P7_AccelerationProbability)
                newSpeed++;
            Gap possibleGap = ComputeGap();
            // Checking int.MaxValue first stops the sum from overflowing when no car was found. A
            // gap plus the leader's acceleration larger than the speed leaves room, so only random
            // slowing applies.
            if (possibleGap.Length == int.MaxValue
                || possibleGap.Length + possibleGap.FollowingCarAcceleration > newSpeed)
            {
                if (newSpeed > 1)
                {
                    if (newSpeed < parameters.P6_DecProbabilitySpeedBound)
                    {
                        if (random.NextDouble() < parameters.P5_LowSpeedDecProbability)
                            newSpeed--;
                    }
                    else if (random.NextDouble() < parameters.P8_HighSpeedDecProbability)
                        newSpeed--;
                }
            }
            else if (possibleGap.FollowingCarAcceleration > 0)
            {
                // The gap is too short, so the speed is derived from the room ahead. For example,
                // a gap of 3, a leader acceleration of 1 and a P9 of 2 give round(4 / 2) = 2.
                newSpeed = (int)Math.Round((possibleGap.Length + possibleGap.FollowingCarAcceleration)
                    / parameters.P9_DecRateWhenLeadingAcc);
            }
            else
            {
                newSpeed = (int)Math.Round((possibleGap.Length + possibleGap.FollowingCarAcceleration)
                    / parameters.P10_DecRateWhenLeadingDec);
            }
        }
        //Helper of Step 1
        private Gap ComputeGap()
        {
            // Looks ahead twice the new speed in cells, starting at the cell after the front.
            CellWalkers.LimitedStepsCellWalker forwardCellWalker
                = new CellWalkers.LimitedStepsCellWalker(new CellWalkers.ForwardCellWalker(firstCell.FollowingCell), newSpeed * 2);
            foreach (Cell cell in forwardCellWalker.GetNext())
            {
                if (cell.Car != null)
                {
                    // The leader's acceleration is its current speed minus its previous speed.
                    // Both change only in PrepareForNextSimulationStep, so every car in a step
                    // reads the same values.
                    return new Gap(forwardCellWalker.CellsWalked, cell.Car.CurrentSpeed - cell.Car.PreviousSpeed);
                }
            }
            return new Gap(int.MaxValue);
        }
        //Step 2: assigning new cells to the car
        private Cell SetToNextCells()
        {
            // A null cell means the walk left the topology and only increments outside; every
            // other cell is marked with this car.
            CellWalkers.LimitedMinimumStepsCellWalker forwardMinCellWalker
                = new CellWalkers.LimitedMinimumStepsCellWalker(new CellWalkers.ForwardCellWalker(firstCell.FollowingCell), newSpeed);
            foreach (Cell cell in forwardMinCellWalker.GetNext())
                if (cell == null)
                    outside++;
                else
                    cell.Car = this;
            firstCell = forwardMinCellWalker.LastCell ?? firstCell;
            return firstCell;
        }


        internal void PrepareForNextSimulationStep()
        {
            previousSpeed = currentSpeed;
            currentSpeed = newSpeed;
            // If the backward walk from the cell behind the front reaches a null cell, the method
            // returns and nothing is cleared.
            CellWalkers.LimitedMinimumStepsCellWalker backwardMinCellWalker
                = new CellWalkers.LimitedMinimumStepsCellWalker(new CellWalkers.BackwardCellWalker(firstCell.PreviousCell), length);
            foreach (Cell cell in backwardMinCellWalker.GetNext())
                if (cell == null)
                    return;
            // Clears this car's marks from the cell where the walk ended, going backwards.
            RemoveCarFromCells(backwardMinCellWalker.LastCell);
        }

        private void RemoveCarFromCells(Cell fromCell)
        {
            CellWalkers.BackwardCarCellWalker backwardCarCellWalker
                = new CellWalkers.BackwardCarCellWalker(fromCell, this);
            foreach (Cell cell in backwardCarCellWalker.GetNext())
                cell.Car = null;
        }

        internal void RemoveCarFromCells() { RemoveCarFromCells(firstCell); }
    }
}
