/*
 * Simulation moves between these states through Run, StepForward, Pause and Stop.
 */
namespace Microscopic_Traffic_Simulator___Model.SimulationControl
{
    public enum SimulationState
    {
        SimulationStopped,
        SimulationRunning,
        SimulationPaused
    }
}
