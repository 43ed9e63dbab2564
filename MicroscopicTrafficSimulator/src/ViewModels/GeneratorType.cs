namespace Microscopic_Traffic_Simulator.ViewModels
{
    /// <summary>
    /// Kind of the generators that are put on lane starts. Every generator is of the one kind that
    /// CanvasViewModel.CreateGeneratorForLane makes, so no value is named yet.
    /// </summary>
    enum GeneratorType
    {
    }
}
