/*
 * Carries the simulation speed before and after a change to event handlers.
 */
using System;

namespace Microscopic_Traffic_Simulator___Model.SimulationControl
{
    public class SimulationSpeedChangeEventArgs : EventArgs
    {
        public double OldSimulationSpeed { get; set; }
        public double NewSimulationSpeed { get; set; }
    }
}
