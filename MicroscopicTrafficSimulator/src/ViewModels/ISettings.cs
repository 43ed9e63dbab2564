namespace Microscopic_Traffic_Simulator.ViewModels
{
    /// <summary>
    /// Settings kept between runs of the program. Changes are kept only after Save.
    /// </summary>
    interface ISettings
    {
        string LastGeometricTopologyPath { get; set; }
        int PreviousSeed { get; set; }
        bool PreviousSeedNull { get; set; }
        bool IsSeedSettingAutomatic { get; set; }
        bool IsPreviousSeedUsed { get; set; }
        string PathToParameters { get; set; }
        void Save();
    }
}
