/*
 * Keeps the canvas's own copy of the editing and simulation state, filled in by messenger handlers
 * registered in the constructor, and applies lane and generator edits to the geometric topology it
 * holds. Each handler only stores its payload, and the getters read those fields later. Each edit
 * method changes the topology and then publishes a modified message, so a topology message must
 * have arrived before any edit.
 */
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects;
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.GeneralParameters;
using Microscopic_Traffic_Simulator___Model.GeometricObjects;
using Microscopic_Traffic_Simulator___Model.GeometricObjects.Lanes;
using Microscopic_Traffic_Simulator___Model.TrafficObjects;
using System.Windows;

namespace Microscopic_Traffic_Simulator.ViewModels
{
    /// <summary>
    /// Mirrors construction and simulation state from messenger messages. The topologies stay null
    /// until their messages arrive.
    /// </summary>
    internal class CanvasViewModel : ViewModelBase
    {

        GeometricTopology geometricTopology;
        internal GeometricTopology GeometricTopology
        {
            get { return geometricTopology; }
        }

        CellularTopology cellularTopology;
        internal CellularTopology CellularTopology
        {
            get { return cellularTopology; }
        }

        /// <summary>
        /// Written by two messages: a construction-mode change stores its payload, and a build
        /// request resets it to None. Whichever arrives last wins, and before either it holds the
        /// enum's default.
        /// </summary>
        BuildingMode buildingMode;
        internal BuildingMode BuildingMode
        {
            get { return buildingMode; }
        }

        LaneType currentLaneType;
        internal LaneType CurrentLaneType
        {
            get { return currentLaneType; }
        }

        internal CanvasViewModel(Messages.Messenger messenger)
        {
            this.messenger = messenger;

            // These handlers only copy the payload into fields and raise no property change, so
            // nothing bound to this view model is notified.
            messenger.GetEvent<ConstructionViewModel.GeometricTopologyMessage>()
               .Subscribe((geometricTopology) => { this.geometricTopology = geometricTopology; });
            messenger.GetEvent<SimulationControlViewModel.CellularTopologyMessage>()
                .Subscribe((cellularTopology) => { this.cellularTopology = cellularTopology; });
            // Requesting a cellular topology ends construction mode.
            messenger.GetEvent<ConstructionViewModel.BuildCellularTopologyMessage>()
                .Subscribe((geometricTopology, parameters) => { this.buildingMode = BuildingMode.None; });
            messenger.GetEvent<ConstructionViewModel.LaneTypeChangedMessage>()
                .Subscribe((laneType) => { this.currentLaneType = laneType; });
            messenger.GetEvent<ConstructionViewModel.IsConstructionModeChangedMessage>()
                .Subscribe((buildingMode) => { this.buildingMode = buildingMode; });
        }

        /// <summary>
        /// Needs a published geometric topology. The message lets listeners redraw.
        /// </summary>
        internal void BuildNewStraightLane(Point startPoint, Point endPoint)
        {
            // The lane is added before publishing so that listeners redrawing on the message
            // already see it.
            geometricTopology.AddLane(new StraightLane(startPoint, endPoint));
            messenger.GetEvent<ConstructionViewModel.GeometricTopologyModifiedMessage>().Publish();
        }

        /// <summary>
        /// The points go to BezierLane in start, first control, second control, end order, while
        /// the renderer's curve geometry call takes the end point before the controls, so the two
        /// orders must not be mixed.
        /// </summary>
        internal void BuildNewBezierLane(Point startPoint, Point firstControlPoint, Point secondControlPoint, Point endPoint)
        {
            geometricTopology.AddLane(new BezierLane(startPoint, firstControlPoint, secondControlPoint, endPoint));
            messenger.GetEvent<ConstructionViewModel.GeometricTopologyModifiedMessage>().Publish();
        }

        /// <summary>
        /// Replaces any generator already on the start node. The message marks the topology
        /// unsaved; redrawing is up to the caller.
        /// </summary>
        internal void CreateGeneratorForLane(Lane laneWhereGeneratorToAdd)
        {
            laneWhereGeneratorToAdd.StartNode.Generator = new Generator();
            messenger.GetEvent<ConstructionViewModel.GeometricTopologyModifiedMessage>().Publish();
        }
    }
}
