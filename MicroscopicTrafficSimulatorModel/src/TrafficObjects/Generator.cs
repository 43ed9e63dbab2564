/*
 * Produces cars at a connected cell from a queue of tickets, each ticket holding the initial speed
 * of one car. PerformAction adds a ticket and raises an event only when the queue goes from empty
 * to one ticket. GetNewCar turns the oldest ticket into a car once the cell is free. The base
 * class adds a speed-zero ticket every five seconds, and subclasses can override the timing and
 * the action.
 */
using System;
using System.Collections.Generic;
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects;
using Microscopic_Traffic_Simulator___Model.SimulationControl;
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.GeneralParameters;
using Microscopic_Traffic_Simulator___Model.GeneralParameters;

namespace Microscopic_Traffic_Simulator___Model.TrafficObjects
{
    [Serializable]
    public class Generator : ISimulationEventsGenerator
    {
        public bool IsPauseScheduled { get { return false; } }

        /// <summary>
        /// Field initializers do not run when BinaryFormatter restores an object, so after loading
        /// this queue is null until InitializeTickets is called.
        /// </summary>
        [NonSerialized]
        private Queue<int> tickets = new Queue<int>();

        [NonSerialized]
        private Cell connectedCell;

        internal Cell ConnectedCell
        {
            get { return connectedCell; }
            set { connectedCell = value; }
        }

        private const int GeneratorSimulationPriority = 0;
        public int Priority { get { return GeneratorSimulationPriority; } }

        // Its listeners are not serializable, so the event is not saved with the topology.
        [field: NonSerialized]
        internal event EventHandler WasZeroTicketsNowOneTicketIsAvailable;

        internal Car GetNewCar(out bool lastTicketUsed, TransitionFunctionParameters transitionFunctionParameters)
        {
            lastTicketUsed = false;

            // Returns null without taking a ticket when none are queued or the cell already holds
            // a car, so the ticket waits for a later call.
            if (tickets.Count == 0 || connectedCell.Car != null)
                return null;

            var speed = tickets.Dequeue();

            if (tickets.Count == 0)
                lastTicketUsed = true;

            var car = new Car(connectedCell, speed, transitionFunctionParameters);
            connectedCell.Car = car;

            return car;
        }

        public virtual TimeSpan GetTimeToNextAction(Random random)
        {
            return TimeSpan.FromSeconds(5);
        }

        public virtual void PerformAction(Random random)
        {
            GenerateTicket(0);
        }

        protected void GenerateTicket(int initialSpeed)
        {
            tickets.Enqueue(initialSpeed);

            if (tickets.Count == 1)
                OnWasZeroTicketsNowOneTicketWasGenerated();
        }

        internal void InitializeTickets()
        {
            tickets = new Queue<int>();
        }

        private void OnWasZeroTicketsNowOneTicketWasGenerated()
        {
            if (WasZeroTicketsNowOneTicketIsAvailable != null)
                WasZeroTicketsNowOneTicketIsAvailable(this, EventArgs.Empty);
        }
    }
}
