namespace Microscopic_Traffic_Simulator.ViewModels
{
    /// <summary>
    /// Straight is the default value, which CanvasRoadPreviewer starts with.
    /// </summary>
    enum LaneType
    {
        Straight,
        Bezier
    }
}
