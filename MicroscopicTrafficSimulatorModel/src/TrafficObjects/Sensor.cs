/*
 * Generator driven by recorded traffic: it replays cars from an input file of times and speeds,
 * and collects speeds reported back into output records. LoadInputRecords must run before the
 * simulation, and the CellularTopologyParameters setter must run before any speed conversion.
 * SaveOutputRecords writes the collected records afterwards. GetTimeToNextAction and PerformAction
 * keep separate indices into the input records, and each index advances by one per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.GeneralParameters;
using Microscopic_Traffic_Simulator___Model.Utilities;

namespace Microscopic_Traffic_Simulator___Model.TrafficObjects
{
    [Serializable]
    public class Sensor : Generator
    {
        [NonSerialized]
        List<Record> inputRecords;

        [NonSerialized]
        List<Record> outputRecords;

        private struct Record
        {
            public TimeSpan Time;
            public double Speed;
        }

        private string pathToInputRecords;
        private string pathToOutputRecords;

        private int actionToGetTimeTo;
        private int actionToPerform;

        protected CellularTopologyParameters cellularTopologyParameters;

        internal CellularTopologyParameters CellularTopologyParameters
        {
            set { cellularTopologyParameters = value; }
        }

        public Sensor(string pathToInputRecords, string pathToOutputRecords)
        {
            this.pathToInputRecords = pathToInputRecords;
            this.pathToOutputRecords = pathToOutputRecords;
        }

        /// <summary>
        /// Resets both record lists and both indices, so calling it again restarts a replay. Each
        /// line needs a TimeSpan as its first field and an invariant-culture speed in km/h as its
        /// second.
        /// </summary>
        internal void LoadInputRecords()
        {
            inputRecords = new List<Record>();
            outputRecords = new List<Record>();
            
            actionToGetTimeTo = 0;
            actionToPerform = 0;

            var loader = new FileLineDataLoader(pathToInputRecords);

            foreach (var data in loader.GetLinesWithData())
            {
                inputRecords.Add(new Record()
                {
                    Time = TimeSpan.Parse(data[0]),
                    Speed = double.Parse(data[1], System.Globalization.CultureInfo.InvariantCulture)
                });
            }
        }

        internal void SaveOutputRecords()
        {
            var store = new FileDataStore(pathToOutputRecords);
            using (var writer = store.GetStreamWriter())
            {
                foreach (var record in outputRecords)
                    writer.WriteLine(String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", record.Time, record.Speed));
            }
        }

        /// <summary>
        /// Returns the first record's time itself, then the gap between each record and the one
        /// before it, and TimeSpan.MaxValue once all records are used; for records at 00:00:10 and
        /// 00:00:25 the calls give 10 s, then 15 s, then MaxValue.
        /// </summary>
        public override TimeSpan GetTimeToNextAction(Random random)
        {
            if (actionToGetTimeTo == inputRecords.Count)
                return TimeSpan.MaxValue;
            else if (actionToGetTimeTo == 0)
                return inputRecords[actionToGetTimeTo++].Time;
            else
                return inputRecords[actionToGetTimeTo].Time - inputRecords[actionToGetTimeTo++ - 1].Time;
        }

        public override void PerformAction(Random random)
        {
            GenerateTicket(cellularTopologyParameters.FromKphSpeedToSimSpeed(inputRecords[actionToPerform++].Speed));
        }

        /// <summary>
        /// Stores the speed converted back to km/h.
        /// </summary>
        internal void AddOutputRecord(TimeSpan time, int speed)
        {
            outputRecords.Add(new Record()
            {
                Time = time,
                Speed = cellularTopologyParameters.FromSimSpeedToKphSpeed(speed)
            });
        }
    }
}
