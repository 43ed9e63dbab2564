namespace Microscopic_Traffic_Simulator.ViewModels
{
    /// <summary>
    /// What a click on the canvas builds.
    /// </summary>
    enum BuildingMode
    {
        None,
        Lane,
        Generator
    }
}
