using System;

namespace Microscopic_Traffic_Simulator___Model.SimulationControl
{
    /*An object whose actions the simulation performs at their model times*/
    public interface ISimulationEventsGenerator
    {
        /// <summary>
        /// Model time from now to the next action. TimeSpan.MaxValue means no further action.
        /// </summary>
        TimeSpan GetTimeToNextAction(Random random);

        void PerformAction(Random random);

        /// <summary>
        /// Of two actions due at the same time, the one with the lower priority is performed first.
        /// </summary>
        int Priority { get; }

        /// <summary>
        /// Read after each action; true pauses the running simulation.
        /// </summary>
        bool IsPauseScheduled { get; }
    }
}
