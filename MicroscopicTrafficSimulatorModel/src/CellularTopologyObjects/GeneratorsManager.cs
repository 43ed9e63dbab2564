/*
 * Keeps the simulation's generators and, on each processing call, lets those holding tickets
 * create cars that the cars manager puts on their connected cells. A generator joins the ticket
 * list through its event when its tickets go from zero to one, and leaves it once its last ticket
 * is used. Generators must be registered before InitializeGenerators, since only registered ones
 * get their tickets initialized and are listened to. Sensors also load input records at
 * initialization and save output records when the work is finalized.
 */
using System;
using System.Collections.Generic;
using Microscopic_Traffic_Simulator___Model.GeneralParameters;
using Microscopic_Traffic_Simulator___Model.SimulationControl;
using Microscopic_Traffic_Simulator___Model.TrafficObjects;

namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects
{
    /*Manages the generators and the cars that they bring into the topology.*/
    public class GeneratorsManager
    {
        /*Data structures*/
        private CarsManager carsManager;
        /// <summary>
        /// Handed to each generator when it creates a car.
        /// </summary>
        private TransitionFunctionParameters transitionFunctionParameters;
        private List<Generator> generators = new List<Generator>();
        /// <summary>
        /// Generators that hold tickets, in the order in which their first ticket came.
        /// </summary>
        private List<Generator> generatorsWithTickets = new List<Generator>();

        /*Constructor*/
        internal GeneratorsManager(CarsManager carsManager, TransitionFunctionParameters transitionFunctionParameters,
            GpsRecordsManager gpsRecordsManager)
        {
            this.carsManager = carsManager;
            this.transitionFunctionParameters = transitionFunctionParameters;
        }

        internal void InitializeGeneratorForSimulation(Generator generator,
            List<ISimulationEventsGenerator> simulationEventsGenerators)
        {
            generators.Add(generator);
            simulationEventsGenerators.Add(generator);
            generator.WasZeroTicketsNowOneTicketIsAvailable += generator_WasZeroTicketsNowOneTicketIsAvailable;
        }

        internal void InitializeGenerators()
        {
            // Cleared first, so only tickets from this initialization onward put generators in the
            // list.
            generatorsWithTickets.Clear();
            foreach (Generator generator in generators)
            {
                generator.InitializeTickets();
                if (generator is Sensor)
                    (generator as Sensor).LoadInputRecords();
            }
        }

        internal void ProcessGenerators(TimeSpan currentModelTime)
        {
            bool lastTicketUsed;
            // Iterates a copy because generators are removed from the list inside the loop, which
            // would break enumeration of the list itself.
            foreach (Generator generator in generatorsWithTickets.ToArray())
            {
                // A null car means this ticket brought no car; whether it was the last ticket is
                // reported separately.
                Car car = generator.GetNewCar(out lastTicketUsed, transitionFunctionParameters);
                if (car != null)
                    carsManager.AddNewCar(car, generator.ConnectedCell);
                // The generator comes back through its event when it next goes from zero tickets
                // to one.
                if (lastTicketUsed)
                    generatorsWithTickets.Remove(generator);
            }
        }

        internal void FinalizeGeneratorsWork()
        {
            generatorsWithTickets.Clear();
            foreach (Generator generator in generators)
                if (generator is Sensor)
                    (generator as Sensor).SaveOutputRecords();
        }

        /// <summary>
        /// Unsubscribes from each registered generator; the generators themselves stay registered.
        /// </summary>
        public void DetachFromGeneratorEvents()
        {
            foreach (Generator generator in generators)
                generator.WasZeroTicketsNowOneTicketIsAvailable -= generator_WasZeroTicketsNowOneTicketIsAvailable;
        }

        private void generator_WasZeroTicketsNowOneTicketIsAvailable(object sender, EventArgs e)
        {
            // Appending keeps the list in the order in which the generators' first tickets came.
            generatorsWithTickets.Add((Generator)sender);
        }
    }
}
