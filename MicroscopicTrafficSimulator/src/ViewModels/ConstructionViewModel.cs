/*
 * Holds the geometric topology being edited and the current construction choices, announcing
 * changes through the messenger. Creating or opening a topology publishes it in a
 * `GeometricTopologyMessage`. When a parameters message arrives, the current topology and those
 * parameters are republished as a build request. That build request in turn resets the building
 * mode to none. Building-mode and lane-type setters publish their message before raising the
 * property change.
 */
using Microscopic_Traffic_Simulator.ViewModels.Messages;
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.GeneralParameters;
using Microscopic_Traffic_Simulator___Model.GeometricObjects;

namespace Microscopic_Traffic_Simulator.ViewModels
{
    internal class ConstructionViewModel : ViewModelBase
    {
        private GeometricTopology geometricTopology;
        internal GeometricTopology GeometricTopology
        {
            get { return geometricTopology; }
        }

        internal class GeometricTopologyMessage : ParameterizedMessage<GeometricTopology> { }

        internal class GeometricTopologyModifiedMessage : Message { }

        internal class BuildCellularTopologyMessage : ParameterizedMessage<GeometricTopology, Parameters> { }


        BuildingMode currentBuildingMode;
        public BuildingMode CurrentBuildingMode
        {
            get { return currentBuildingMode; }
            set
            {
                currentBuildingMode = value;
                // Published on every assignment, even when the value does not change.
                messenger.GetEvent<IsConstructionModeChangedMessage>().Publish(value);
                OnPropertyChanged("CurrentBuildingMode");
            }
        }


        LaneType currentLaneType;
        public LaneType CurrentLaneType
        {
            get { return currentLaneType; }
            set
            {
                currentLaneType = value;
                // Published first, so the canvas holds the new type when the view hears of it.
                messenger.GetEvent<LaneTypeChangedMessage>().Publish(value);
                OnPropertyChanged("CurrentLaneType");
            }
        }

        GeneratorType currentGeneratorType;
        public GeneratorType CurrentGeneratorType
        {
            get { return currentGeneratorType; }
            set
            {
                // Only raises the property change; no messenger message is sent for the generator
                // type.
                currentGeneratorType = value; OnPropertyChanged("CurrentGeneratorType");
            }
        }


        internal class LaneTypeChangedMessage : ParameterizedMessage<LaneType> { };
        internal class IsConstructionModeChangedMessage : ParameterizedMessage<BuildingMode> { };


        internal ConstructionViewModel(Messages.Messenger messenger)
        {
            this.messenger = messenger;

            // The topology is read from the field when the parameters arrive, so it is null if
            // none was created or opened yet.
            messenger.GetEvent<ParametersViewModel.ParametersMessage>().Subscribe((parameters) =>
                {
                    messenger.GetEvent<ConstructionViewModel.BuildCellularTopologyMessage>().Publish(geometricTopology, parameters);
                }
            );
            // The canvas ends construction mode on a build request, so the panel shows that too.
            messenger.GetEvent<BuildCellularTopologyMessage>().Subscribe((topology, parameters) => CurrentBuildingMode = BuildingMode.None);
        }


        internal void CreateNewGeometricTopology()
        {
            // Replaces any previous topology, and listeners receive the new instance.
            geometricTopology = new GeometricTopology();
            messenger.GetEvent<GeometricTopologyMessage>().Publish(geometricTopology);
        }

        internal void OpenGeometricTopology(string path)
        {
            // If deserialization throws, the field keeps its old topology and no message is
            // published.
            geometricTopology = GeometricTopology.Deserialize(path);
            messenger.GetEvent<GeometricTopologyMessage>().Publish(geometricTopology);
        }

        internal void SaveGeometricTopology(string path)
        {
            // Needs a topology to have been created or opened first.
            geometricTopology.Serialize(path);
        }
    }
}
