/*
 * Scales a TimeSpan by a real factor, rounding to the nearest tick. Simulation uses these to
 * convert between wall-clock and model durations.
 */
using System;

namespace Microscopic_Traffic_Simulator___Model.Utilities
{
    public static class TimeSpanExtensions
    {
        public static TimeSpan Multiply(this TimeSpan timeSpan, double factor)
        {
            return TimeSpan.FromTicks((long)Math.Round(timeSpan.Ticks * factor));
        }

        public static TimeSpan Divide(this TimeSpan timeSpan, double divisor)
        {
            return TimeSpan.FromTicks((long)Math.Round(timeSpan.Ticks / divisor));
        }
    }
}
