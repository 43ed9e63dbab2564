using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects;
using Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.GeneralParameters;
using Microscopic_Traffic_Simulator___Model.GeometricObjects;
using Microscopic_Traffic_Simulator___Model.GeometricObjects.Lanes;
using Microscopic_Traffic_Simulator___Model.TrafficObjects;
using Xunit;

namespace MicroscopicTrafficSimulator.Tests
{
    /// <summary>
    /// Tests in this collection change the working directory, where a run reads and writes its
    /// records, so they run one at a time.
    /// </summary>
    [CollectionDefinition(Name)]
    public class WorkingDirectoryCollection
    {
        public const string Name = "Working directory";
    }

    static class TestModel
    {
        /// <summary>
        /// Makes a new empty working directory with the given input records and enters it.
        /// </summary>
        internal static string EnterNewWorkingDirectory(string gpsInput = "", string sensorInput = "")
        {
            string directory = Path.Combine(Path.GetTempPath(), "mts-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "gpsin.txt"), gpsInput);
            File.WriteAllText(Path.Combine(directory, "sensorin.txt"), sensorInput);
            Directory.SetCurrentDirectory(directory);
            return directory;
        }

        /// <summary>
        /// The values that ParametersViewModel.SetDefaults sets.
        /// </summary>
        internal static Parameters DefaultParameters()
        {
            var parameters = new Parameters();
            parameters.CellularTopologyParameters.P1_CellLength = 1.0;
            parameters.CellularTopologyParameters.P2_SimulationStepInterval = TimeSpan.FromSeconds(1);
            parameters.TransitionFunctionParameters.P5_LowSpeedDecProbability = 0.2;
            parameters.TransitionFunctionParameters.P6_DecProbabilitySpeedBound = 15;
            parameters.TransitionFunctionParameters.P7_AccelerationProbability = 0.8;
            parameters.TransitionFunctionParameters.P8_HighSpeedDecProbability = 0.1;
            parameters.TransitionFunctionParameters.P9_DecRateWhenLeadingAcc = 2.0;
            parameters.TransitionFunctionParameters.P10_DecRateWhenLeadingDec = 3.0;
            return parameters;
        }

        /// <summary>
        /// A geometric topology of the lanes, each with a generator on its start node.
        /// </summary>
        internal static GeometricTopology TopologyWithGenerators(params Lane[] lanes)
        {
            var geometricTopology = new GeometricTopology();
            foreach (Lane lane in lanes)
            {
                lane.StartNode.Generator = new Generator();
                geometricTopology.AddLane(lane);
            }
            return geometricTopology;
        }

        internal static CellularTopology Build(Parameters parameters, params Lane[] lanes)
        {
            return new CellularTopology(TopologyWithGenerators(lanes), parameters);
        }

        internal static void WaitFor(Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(stopwatch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Thread.Sleep(5);
            }
        }
    }
}
