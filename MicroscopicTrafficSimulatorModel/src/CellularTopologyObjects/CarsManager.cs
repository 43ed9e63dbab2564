using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microscopic_Traffic_Simulator___Model.TrafficObjects;

namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects
{
    /*Manages the simulation of the cars.*/
    public class CarsManager
    {
        /*Data structures*/
        private Dictionary<Car, Cell> cellsWithCarInPreviousStep = new Dictionary<Car, Cell>();
        private Dictionary<Car, Cell> cellsWithCarInCurrentStep = new Dictionary<Car, Cell>();

        /*Getters and setters*/
        public ReadOnlyDictionary<Car, Cell> CellsWithCarInPreviousStep
        { get { return new ReadOnlyDictionary<Car, Cell>(cellsWithCarInPreviousStep); } }
        public ReadOnlyDictionary<Car, Cell> CellsWithCarInCurrentStep
        { get { return new ReadOnlyDictionary<Car, Cell>(cellsWithCarInCurrentStep); } }

        /*PerformTransition helpers*/
        internal void SwapCarsPreviousAndCurrentDictionaries()
        {
            //Swap dictionaries' references for better performance
            Dictionary<Car, Cell> tempCellInPrevStep = cellsWithCarInPreviousStep;
            // After the swap the previous-step dictionary holds the cars moved last step, and the
            // next transition loop iterates over them.
            cellsWithCarInPreviousStep = cellsWithCarInCurrentStep;
            cellsWithCarInCurrentStep = tempCellInPrevStep;
        }

        /// <summary>
        /// Cars are first collected into a set because entries cannot be removed from the
        /// dictionary while it is being enumerated.
        /// </summary>
        internal void ProcessCarsOutsideOfTopology()
        {
            //Create a hashset of cars that are outside of the topology
            var carsOutsideTopology = new HashSet<Car>();
            Car car;
            foreach (var kvp in cellsWithCarInCurrentStep)
            {
                car = kvp.Key;
                if (!car.IsStillInTopology)
                {
                    // The car's cells are freed before its entries are dropped, so no cell keeps
                    // pointing to a removed car.
                    car.RemoveCarFromCells();
                    carsOutsideTopology.Add(car);
                }
            }

            //Remove all cars from dictionaries using the help of the hashset
            foreach (var carOutsideTopology in carsOutsideTopology)
            {
                cellsWithCarInPreviousStep.Remove(carOutsideTopology);
                cellsWithCarInCurrentStep.Remove(carOutsideTopology);
            }
        }

        internal void PerformTransitionForAllCars(Random random, TimeSpan currentModelTime)
        {
            Car car;
            Cell cell;
            Sensor sensor;
            // Enumerates the previous-step dictionary and writes into the current-step one, so
            // adding entries does not disturb the loop.
            foreach (var kvp in cellsWithCarInPreviousStep)
            {
                car = kvp.Key;
                cell = car.PerformTransition(random);
                // The sensor is the one on the cell just ahead of any cell that the front reached
                // in this step, so a car that moves several cells at once does not jump over it.
                sensor = null;
                for (Cell reached = kvp.Value; sensor == null && reached != cell; )
                {
                    reached = reached.FollowingCell;
                    sensor = reached.FollowingCell == null ? null : reached.FollowingCell.Sensor;
                }
                if (sensor != null && !car.IsRecordedBySensor)
                    sensor.AddOutputRecord(currentModelTime, car.NewSpeed);
                // The indexer adds or overwrites, so a car carried over from an earlier step is
                // updated in place.
                cellsWithCarInCurrentStep[car] = cell;
            }
        }

        internal void PrepareCarsForNextSimulationStep()
        {
            Car car;
            foreach (var kvp in cellsWithCarInCurrentStep)
            {
                car = kvp.Key;
                car.PrepareForNextSimulationStep();
            }
        }

        internal void AddNewCar(Car newCar, Cell cell)
        {
            // A new car goes into both dictionaries so it survives the next swap. Add throws if
            // the car is already present.
            cellsWithCarInPreviousStep.Add(newCar, cell);
            cellsWithCarInCurrentStep.Add(newCar, cell);
        }

        internal void ClearCars()
        {
            // Cells are freed before the dictionaries are cleared.
            foreach (var kvp in cellsWithCarInPreviousStep)
                kvp.Key.RemoveCarFromCells();
            cellsWithCarInPreviousStep.Clear();
            cellsWithCarInCurrentStep.Clear();
        }
    }
}
