using System;

namespace Microscopic_Traffic_Simulator___Model.GeometricObjects.Nodes
{
    /*Node that lies on a lane between its start and end*/
    [Serializable]
    public abstract class InnerNode
    {
    }
}
