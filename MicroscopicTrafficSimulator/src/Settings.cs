/*
 * Implements `ISettings` by reading and writing the application's stored user settings, one
 * property per setting. Assigned values stay in memory until `Save` writes them out.
 */
using Microscopic_Traffic_Simulator.ViewModels;

namespace Microscopic_Traffic_Simulator.Views
{
    internal class Settings : ISettings
    {
        public string LastGeometricTopologyPath
        {
            get { return Properties.Settings.Default.LastGeometricTopologyPath; }
            set { Properties.Settings.Default.LastGeometricTopologyPath = value; }
        }

        public int PreviousSeed
        {
            get { return Properties.Settings.Default.PreviousSeed; }
            set { Properties.Settings.Default.PreviousSeed = value; }
        }

        /// <summary>
        /// Kept as a separate flag alongside `PreviousSeed`, which is a plain int.
        /// </summary>
        public bool PreviousSeedNull
        {
            get { return Properties.Settings.Default.PreviousSeedNull; }
            set { Properties.Settings.Default.PreviousSeedNull = value; }
        }

        public bool IsSeedSettingAutomatic
        {
            get { return Properties.Settings.Default.IsSeedSettingAutomatic; }
            set { Properties.Settings.Default.IsSeedSettingAutomatic = value; }
        }

        public bool IsPreviousSeedUsed
        {
            get { return Properties.Settings.Default.IsPreviousSeedUsed; }
            set { Properties.Settings.Default.IsPreviousSeedUsed = value; }
        }

        public string PathToParameters
        {
            get { return Properties.Settings.Default.PathToParameters; }
            set { Properties.Settings.Default.PathToParameters = value; }
        }

        /// <summary>
        /// Writes every changed value to the settings store; without this call, assignments are
        /// lost when the application closes.
        /// </summary>
        public void Save()
        {
            Properties.Settings.Default.Save();
        }
    }
}
