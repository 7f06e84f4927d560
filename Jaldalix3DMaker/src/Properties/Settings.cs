using System.Configuration;

namespace Jaldalix._3DMaker.Properties
{
    /// <summary>
    /// The user's own settings, kept by the framework in the user's configuration file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings _default = (Settings) Synchronized(new Settings());

        public static Settings Default
        {
            get { return _default; }
        }

        /// <summary>
        /// The settings profile selected when the program was last closed.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastSettingsName
        {
            get { return (string) this["LastSettingsName"]; }
            set { this["LastSettingsName"] = value; }
        }
    }
}
