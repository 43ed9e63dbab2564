/*
 * Holds the cellular topology parameters and the transition function parameters together, and
 * saves or loads them as one object with BinaryFormatter. Deserialize reads a file written by
 * Serialize and sets a ModelTypesBinder on the formatter for that read.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using Microscopic_Traffic_Simulator___Model.GeneralParameters;
using System.IO;
using Microscopic_Traffic_Simulator___Model.Utilities;

namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects.GeneralParameters
{
    [Serializable]
    public class Parameters
    {
        public CellularTopologyParameters CellularTopologyParameters { get { return cellularTopologyParameters; } }

        public TransitionFunctionParameters TransitionFunctionParameters { get { return transitionFunctionParameters; } }

        public static Parameters Deserialize(string path)
        {
            // The file is opened read-only with shared reading, so other readers may have it open
            // at the same time; the result is cast back to Parameters.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                return (Parameters)(new BinaryFormatter() { Binder = new ModelTypesBinder() }).Deserialize(fs);
        }

        public void Serialize(string path)
        {
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                (new BinaryFormatter()).Serialize(fs, this);
        }

        private CellularTopologyParameters cellularTopologyParameters = new CellularTopologyParameters();
        private TransitionFunctionParameters transitionFunctionParameters = new TransitionFunctionParameters();
    }
}
