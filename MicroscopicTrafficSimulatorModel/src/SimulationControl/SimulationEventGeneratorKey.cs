/*
 * Orders simulation events by time and then by priority, so a min-heap keyed by this struct yields
 * the earliest event first and, at equal times, the lower priority number.
 */
using System;

namespace Microscopic_Traffic_Simulator___Model.SimulationControl
{
    internal struct SimulationEventGeneratorKey : IComparable
    {
        internal SimulationEventGeneratorKey(TimeSpan time, int priority)
        {
            Time = time;
            Priority = priority;
        }

        public int CompareTo(Object obj)
        {
            // Comparing with anything other than this struct throws.
            if (!(obj is SimulationEventGeneratorKey))
                throw new ArgumentException();

            var other = (SimulationEventGeneratorKey)obj;
            int result = Time.CompareTo(other.Time);
            if (result == 0)
                return Priority.CompareTo(other.Priority);
            else
                return result;
        }
        
        internal TimeSpan Time;
        internal int Priority;
    }
}
