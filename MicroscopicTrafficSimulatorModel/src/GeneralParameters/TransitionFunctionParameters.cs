/*
 * Holds the probabilities, rates and speed bound that the transition function reads when it
 * changes car speeds; Serializable lets an instance be written and read as a whole with .NET
 * serialization.
 */
using System;

namespace Microscopic_Traffic_Simulator___Model.GeneralParameters
{
    [Serializable]
    /*Parameters of the transition function that moves the cars*/
    public class TransitionFunctionParameters
    {
        public double P5_LowSpeedDecProbability { get; set; }
        public int P6_DecProbabilitySpeedBound { get; set; }
        public double P7_AccelerationProbability { get; set; }
        public double P8_HighSpeedDecProbability { get; set; }
        public double P9_DecRateWhenLeadingAcc { get; set; }
        public double P10_DecRateWhenLeadingDec { get; set; }
    }
}
