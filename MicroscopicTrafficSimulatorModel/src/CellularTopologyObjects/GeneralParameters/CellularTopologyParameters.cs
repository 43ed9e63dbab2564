/*
 * Converts speeds between km/h and cells per simulation step. For example, with 7.5 m cells and a
 * 1 s step, 54 km/h gives 54·1000·1 / (3600·7.5) = 2 cells per step, and 2 converts back to 54.
 */
using System;

namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.GeneralParameters
{
    [Serializable]
    /*Cellular automata parameters*/
    public class CellularTopologyParameters
    {
        public double P1_CellLength { get; set; } //in meters
        public TimeSpan P2_SimulationStepInterval { get; set; }

        private const double MetersInKilometer = 1000;
        private const double SecondsInHour = 3600;

        internal int FromKphSpeedToSimSpeed(double kph)
        {
            // Rounds to the nearest whole number of cells, so speeds between steps of the grid are
            // lost.
            return (int)Math.Round(kph * (MetersInKilometer * P2_SimulationStepInterval.TotalSeconds)
                / (SecondsInHour * P1_CellLength));
        }

        internal double FromSimSpeedToKphSpeed(int simSpeed)
        {
            return simSpeed * (SecondsInHour * P1_CellLength)
                / (MetersInKilometer * P2_SimulationStepInterval.TotalSeconds);
        }
    }
}
