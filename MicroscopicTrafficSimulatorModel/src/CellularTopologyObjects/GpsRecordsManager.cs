using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.GeneralParameters;
using Microscopic_Traffic_Simulator___Model.Utilities;

namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects
{
    /*Manages gps records processing and exporting.*/
    public class GpsRecordsManager
    {
        public struct Record
        {
            public Point Point;
            public Vector DirectionNormalizedVector;
            public TimeSpan Time;
            public int CarHashCode;
        }

        public struct LocationAndDirection
        {
            public Point Location;
            public Vector DirectionNormalizedVector;

            internal LocationAndDirection(Point point, Vector directionNormalizedVector)
            {
                Location = point;
                DirectionNormalizedVector = directionNormalizedVector;
            }
        }

        /*Data structures*/
        private CarsManager carsManager;
        /// <summary>
        /// Paths are relative to the working directory.
        /// </summary>
        private string pathToInGPSFile = "gpsin.txt";
        private string pathToOutGPSFile = "gpsout.txt";
        /// <summary>
        /// Null until LoadInputRecordsAndInitializeOutputRecords runs, so recording before that
        /// throws.
        /// </summary>
        private List<Record> outputRecords;
        private List<Record> inputRecords;
        private Dictionary<int, LocationAndDirection> carPreviousGPSInputLocations = new Dictionary<int, LocationAndDirection>();
        private Dictionary<int, LocationAndDirection> carCurrentGPSInputLocations = new Dictionary<int, LocationAndDirection>();
        private HashSet<int> carsInPreviousStepNotInCurrentStep = new HashSet<int>();
        private int gpsInputCarsCounter;
        private CellularTopologyParameters cellularTopologyParameters;

        /*Getters and setters*/
        public ReadOnlyDictionary<int, LocationAndDirection> CarPreviousGPSInputLocations
        { get { return new ReadOnlyDictionary<int, LocationAndDirection>(carPreviousGPSInputLocations); } }
        public ReadOnlyDictionary<int, LocationAndDirection> CarCurrentGPSInputLocations
        { get { return new ReadOnlyDictionary<int, LocationAndDirection>(carCurrentGPSInputLocations); } }

        /*Constructor*/
        internal GpsRecordsManager(CarsManager carsManager, CellularTopologyParameters cellularTopologyParameters)
        {
            this.carsManager = carsManager;
            this.cellularTopologyParameters = cellularTopologyParameters;
        }

        /*Recording output gps data*/
        internal void AddOutputRecord(Record record) { outputRecords.Add(record); }

        //This function is called after the first PerformTransition function so that
        //the time variable in a record refers to time after first step has been performed
        internal void RecordCarsGPSLocations(TimeSpan currentModelTime)
        {
            foreach (var carAndCell in carsManager.CellsWithCarInCurrentStep)
            {
                // A car past the lane end is placed along its direction by outside times the cell
                // length. For example, 2 × 7.5 puts it 15 metres beyond its last cell.
                AddOutputRecord(new Record
                {
                    Point = carAndCell.Value.Location + carAndCell.Value.NormalizedDirectionVector
                            * carAndCell.Key.Outside * cellularTopologyParameters.P1_CellLength,
                    DirectionNormalizedVector = carAndCell.Value.NormalizedDirectionVector,
                    Time = currentModelTime + cellularTopologyParameters.P2_SimulationStepInterval,
                    CarHashCode = carAndCell.Key.GetHashCode()
                });
            }
        }

        /*Managing input gps data*/
        internal void ProcessInputGPSRecords(TimeSpan currentModelTime)
        {
            // Input records must be sorted by time. The counter moves forward through them and
            // never goes back.
            if (gpsInputCarsCounter < inputRecords.Count)
            {
                Record gpsRecord;
                // On the first call, records stamped with the current time seed the current
                // locations.
                if (gpsInputCarsCounter == 0)
                {
                    //First input gps records are added to the topology
                    while (gpsInputCarsCounter < inputRecords.Count
                        && (gpsRecord = inputRecords[gpsInputCarsCounter]).Time == currentModelTime)
                    {
                        carCurrentGPSInputLocations.Add(gpsRecord.CarHashCode,
                            new LocationAndDirection(gpsRecord.Point, gpsRecord.DirectionNormalizedVector));
                        ++gpsInputCarsCounter;
                    }
                }

                HashSet<int> carsInCurrentStepSaved = null;
                bool carsInCurrentStepArePreviousLocations = true;
                //Data for cars in the next time step are extracted into the dictionary for current locations
                while (gpsInputCarsCounter < inputRecords.Count
                    && (gpsRecord = inputRecords[gpsInputCarsCounter]).Time == currentModelTime + cellularTopologyParameters.P2_SimulationStepInterval)
                {
                    // The swap happens once, only when at least one record exists for the next
                    // step. If the next step has no records, both dictionaries stay unchanged.
                    if (carsInCurrentStepArePreviousLocations)
                    {
                        //Swap references for better performance
                        Dictionary<int, LocationAndDirection> tempCarLocationsPrevStep = carPreviousGPSInputLocations;
                        carPreviousGPSInputLocations = carCurrentGPSInputLocations;
                        carCurrentGPSInputLocations = tempCarLocationsPrevStep;
                        carsInCurrentStepSaved = new HashSet<int>();
                        // The reused dictionary still holds the cars of two steps back, so they
                        // are checked as well.
                        carsInPreviousStepNotInCurrentStep.UnionWith(carCurrentGPSInputLocations.Keys);
                    }

                    //Check if a car with the certain hash actually exists
                    if (carCurrentGPSInputLocations.ContainsKey(gpsRecord.CarHashCode))
                        carCurrentGPSInputLocations[gpsRecord.CarHashCode] =
                            new LocationAndDirection(gpsRecord.Point, gpsRecord.DirectionNormalizedVector);
                    else
                        carCurrentGPSInputLocations.Add(gpsRecord.CarHashCode,
                            new LocationAndDirection(gpsRecord.Point, gpsRecord.DirectionNormalizedVector));

                    // Cars seen in the previous batch or left from the one before it, but missing
                    // from this one, remain in the set and are removed below, so vanished cars
                    // disappear after one step.
                    carsInPreviousStepNotInCurrentStep.Remove(gpsRecord.CarHashCode);
                    carsInCurrentStepSaved.Add(gpsRecord.CarHashCode);

                    ++gpsInputCarsCounter;
                    carsInCurrentStepArePreviousLocations = false;
                }

                if (carsInCurrentStepSaved != null)
                    foreach (int carHashCode in carsInPreviousStepNotInCurrentStep)
                        carCurrentGPSInputLocations.Remove(carHashCode);

                // The cars in this batch become the set to check against on the next call.
                if (carsInCurrentStepSaved != null) carsInPreviousStepNotInCurrentStep = carsInCurrentStepSaved;
            }
            else
            {
                // When all records are used up, replay ends with no locations.
                carPreviousGPSInputLocations.Clear();
                carCurrentGPSInputLocations.Clear();
            }
        }

        /*Loading and saving input gps data*/
        internal void ResetGPSInputRecordsInformationAndSaveOutputRecords()
        {
            // This writes the output file and also resets the input replay state for the next run.
            gpsInputCarsCounter = 0;
            carPreviousGPSInputLocations.Clear();
            carCurrentGPSInputLocations.Clear();
            carsInPreviousStepNotInCurrentStep.Clear();
            using (var writer = new FileDataStore(pathToOutGPSFile).GetStreamWriter())
                foreach (var record in outputRecords)
                    writer.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2} {3}",
                        record.Point, record.DirectionNormalizedVector, record.Time, record.CarHashCode));
        }

        internal void LoadInputRecordsAndInitializeOutputRecords()
        {
            outputRecords = new List<Record>();
            inputRecords = new List<Record>();
            // Each line needs four space-separated fields: point, vector, time and hash. Malformed
            // fields throw from Parse.
            foreach (string[] words in new FileLineDataLoader(pathToInGPSFile).GetLinesWithData())
                inputRecords.Add(new Record
                {
                    Point = Point.Parse(words[0]),
                    DirectionNormalizedVector = Vector.Parse(words[1]),
                    Time = TimeSpan.Parse(words[2]),
                    CarHashCode = int.Parse(words[3])
                });
        }
    }
}
