/*
 * Holds the lanes the user has drawn and saves them to, or loads them from, a file with binary
 * serialization. Lanes can only be added, and readers get a read-only view of the list. Loading
 * goes through ModelTypesBinder, which limits which types a file may bring back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Microscopic_Traffic_Simulator___Model.GeometricObjects.Lanes;
using Microscopic_Traffic_Simulator___Model.Utilities;

namespace Microscopic_Traffic_Simulator___Model.GeometricObjects
{
    /*Lanes drawn by the user*/
    [Serializable]
    public class GeometricTopology
    {
        private List<Lane> lanes = new List<Lane>();

        public ReadOnlyCollection<Lane> Lanes { get { return lanes.AsReadOnly(); } }

        public bool IsEmpty { get { return lanes.Count == 0; } }

        public void AddLane(Lane lane)
        {
            lanes.Add(lane);
        }

        public static GeometricTopology Deserialize(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                return (GeometricTopology)(new BinaryFormatter() { Binder = new ModelTypesBinder() }).Deserialize(fs);
        }

        public void Serialize(string path)
        {
            // FileMode.Create overwrites an existing file, and FileShare.None keeps others from
            // opening it while the whole object graph is written.
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                (new BinaryFormatter()).Serialize(fs, this);
        }
    }
}
