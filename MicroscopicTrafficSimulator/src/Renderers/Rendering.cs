namespace Microscopic_Traffic_Simulator.Renderers
{
    /// <summary>
    /// Single draws the cars at their current cells; Continuous slides them from their previous
    /// cells as the step goes on.
    /// </summary>
    enum Rendering
    {
        Single,
        Continuous
    }
}
