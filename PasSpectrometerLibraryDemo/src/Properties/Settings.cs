/*
 * Holds the demo's user-scoped settings through ApplicationSettingsBase, with one shared instance
 * in Default.
 */
using System.Configuration;

namespace PasSpectrometerLibraryDemo.Properties
{
    /// <summary>
    /// The user's settings; MeasurementSettings holds the serialized settings grid.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that several threads can use it.
        /// </summary>
        private static Settings m_default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return m_default; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string MeasurementSettings
        {
            // An empty string until a value is set. Program saves the settings after the main
            // window closes.
            get { return (string)this["MeasurementSettings"]; }
            set { this["MeasurementSettings"] = value; }
        }
    }
}
