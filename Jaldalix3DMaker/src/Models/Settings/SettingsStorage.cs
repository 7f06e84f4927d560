/*
 * Keeps named settings profiles as XML files and holds the one active Settings object that the
 * rest of the program reads. The constructor builds the folder path under the user's Personal
 * folder, creates the folder and starts with the defaults. LoadSettings and LoadDefaultSettings
 * replace the whole Settings object rather than editing it, then raise SettingsChanged so
 * listeners fetch the new instance. SaveSettings writes whatever the current object holds,
 * including any changes callers made to its sub-objects since the last load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Jaldalix._3DMaker.Models.CameraControllers;
using Jaldalix._3DMaker.Models.Exporting;
using Jaldalix._3DMaker.Models.PhotoProcessing;
using Jaldalix._3DMaker.Services;
using Jaldalix.OxLogger;

namespace Jaldalix._3DMaker.Models.Settings
{
    /// <summary>
    /// Keeps each settings profile as an XML file named after it in the Settings folder of the
    /// working directory, e.g. Documents\Jaldalix 3D Maker\Settings\UserSettings.xml. Settings always
    /// holds a complete set of values: the defaults until a profile is loaded.
    /// </summary>
    public class SettingsStorage : ISettingsStorage
    {
        private const string SettingsFilesExtension = ".xml";
        private readonly string _settingsDirectory;
        /// <summary>
        /// One serializer for the Settings type is built once and reused for every load and save.
        /// </summary>
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof (Settings));

        public event EventHandler SettingsChanged;

        public Settings Settings { get; private set; }

        public SettingsStorage(string workingDirectoryName)
        {
            string personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            _settingsDirectory = Path.Combine(personalFolder, workingDirectoryName, "Settings");
            // Does nothing if the folder already exists, and creates any missing parent folders as
            // well.
            Directory.CreateDirectory(_settingsDirectory);
            Settings = GetDefaultSettings();
        }

        /// <summary>
        /// A name without a file loads the defaults.
        /// </summary>
        public void LoadSettings(string settingsName)
        {
            var file = GetSettingsFile(settingsName);
            if (File.Exists(file))
            {
                // If the XML is malformed, Deserialize throws before the assignment. Settings then
                // keeps its previous object and no event is raised.
                using (var reader = new StreamReader(file))
                    Settings = (Settings) _serializer.Deserialize(reader);
            }
            else
                Settings = GetDefaultSettings();

            Log.Write("Settings loaded: " + settingsName, this);
            // This is raised only after Settings has been replaced, so handlers that read Settings
            // get the new object.
            OnSettingsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Overwrites a profile of the same name.
        /// </summary>
        public void SaveSettings(string settingsName)
        {
            // StreamWriter creates the file or truncates an existing one. The profile name is used
            // directly as the file name.
            using (var writer = new StreamWriter(GetSettingsFile(settingsName)))
                _serializer.Serialize(writer, Settings);
            Log.Write("Settings saved: " + settingsName, this);
        }

        public void DeleteSettings(string settingsName)
        {
            // File.Delete does not throw for a missing file, and the folder itself exists from the
            // constructor on.
            File.Delete(GetSettingsFile(settingsName));
            Log.Write("Settings deleted: " + settingsName, this);
        }

        public IEnumerable<string> GetSettingsNames()
        {
            // The folder is listed when this is called. Selecting the names and sorting them
            // happens when the result is enumerated.
            return Directory.GetFiles(_settingsDirectory, "*" + SettingsFilesExtension)
                .Select(Path.GetFileNameWithoutExtension)
                .OrderBy(name => name);
        }

        public void LoadDefaultSettings()
        {
            // A fresh object each time, so edits made to the previous one do not carry over.
            Settings = GetDefaultSettings();
            OnSettingsChanged(EventArgs.Empty);
        }

        private string GetSettingsFile(string settingsName)
        {
            // For example, "UserSettings" becomes UserSettings.xml inside the settings folder.
            return Path.Combine(_settingsDirectory, settingsName + SettingsFilesExtension);
        }

        /// <summary>
        /// Frame counts are among those the capture view offers, and the viewer values are the
        /// viewer's own defaults, so ScriptBuilder writes no option for them.
        /// </summary>
        private static Settings GetDefaultSettings()
        {
            // A new graph is built on each call, so no two Settings objects share sub-objects.
            return new Settings
            {
                CameraManagerSettings = new CameraManagerSettings
                {
                    CameraType = CameraType.None,
                    PhotosAutoSaveEnabled = true
                },
                PhotoCaptureSettings = new PhotoCaptureSettings
                {
                    PauseBeforeSnapshot = 0.5,
                    PauseAfterSnapshot = 0.5,
                    NumberOfHorizontalFrames = 60,
                    NumberOfVerticalFrames = 1
                },
                ScriptBuilderSettings = new ScriptBuilderSettings
                {
                    SelectedScriptType = ScriptType.Simple,
                    Speed = 0.3m,
                    Brake = 0.23m,
                    Hint = string.Empty,
                    AutoStartEnabled = true
                },
                PhotoProcessorSettings = new PhotoProcessorSettings
                {
                    QualityLevel = 95,
                    ExportWidth = 800,
                    ExportZoomWidth = 1600,
                    CopyingToOriginalsDirectoryEnabled = true,
                    ExportFormat = GraphicFormat.JPG
                }
            };
        }

        private void OnSettingsChanged(EventArgs e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot leave a null to invoke.
            var handler = SettingsChanged;
            if (handler != null) handler(this, e);
        }
    }
}
