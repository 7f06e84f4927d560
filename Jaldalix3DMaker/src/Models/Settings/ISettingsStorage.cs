using System;
using System.Collections.Generic;

namespace Jaldalix._3DMaker.Models.Settings
{
    public interface ISettingsStorage
    {
        /// <summary>
        /// Raised after every load, so each part rereads its own settings.
        /// </summary>
        event EventHandler SettingsChanged;
        Settings Settings { get; }
        void LoadSettings(string settingsName);
        void SaveSettings(string settingsName);
        void DeleteSettings(string settingsName);
        IEnumerable<string> GetSettingsNames();
        void LoadDefaultSettings();
    }
}
