/*
 * Declares the user-scoped settings the program keeps between runs. Each property reads and writes
 * the ApplicationSettingsBase indexer under its own name, and its default is given as a string
 * that the settings system converts to the property's type. One shared instance is reached through
 * Default, and changes stay in memory until Save is called on it.
 */
using System.Configuration;

namespace Microscopic_Traffic_Simulator.Properties
{
    /// <summary>
    /// User settings of the program, kept in the user's configuration file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that its indexer can be used from more than one
        /// thread.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Culture name of the interface language; empty means the system's.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UICulture
        {
            // The key must match the property name, because the indexer looks the value up by that
            // name and fails at run time on a name it does not know.
            get { return (string)this["UICulture"]; }
            set { this["UICulture"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastGeometricTopologyPath
        {
            get { return (string)this["LastGeometricTopologyPath"]; }
            set { this["LastGeometricTopologyPath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int PreviousSeed
        {
            // The cast unboxes the value that the settings system converted from the string
            // default "0".
            get { return (int)this["PreviousSeed"]; }
            set { this["PreviousSeed"] = value; }
        }

        /// <summary>
        /// It starts true, so before any seed is saved this marks that PreviousSeed's 0 is not a
        /// stored seed.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool PreviousSeedNull
        {
            get { return (bool)this["PreviousSeedNull"]; }
            set { this["PreviousSeedNull"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsSeedSettingAutomatic
        {
            get { return (bool)this["IsSeedSettingAutomatic"]; }
            set { this["IsSeedSettingAutomatic"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsPreviousSeedUsed
        {
            get { return (bool)this["IsPreviousSeedUsed"]; }
            set { this["IsPreviousSeedUsed"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PathToParameters
        {
            get { return (string)this["PathToParameters"]; }
            set { this["PathToParameters"] = value; }
        }
    }
}
