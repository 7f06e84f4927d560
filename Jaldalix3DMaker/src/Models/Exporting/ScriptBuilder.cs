/*
 * Exports a viewer page by copying a template folder into ExportDirectory and filling the
 * placeholders in its index.html. ScriptType picks the template folder and decides whether a zoom
 * option can be written; the constructor selects Simple. Callers set ExportDirectory and the photo
 * and playback properties, then call Build. Build copies the files, rewrites index.html, marks the
 * script built and loads the finished page into EmbedCode. Setting ExportDirectory clears
 * ScriptIsBuilt, so OpenInBrowser does nothing until Build runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Jaldalix._3DMaker.Helpers;

namespace Jaldalix._3DMaker.Models.Exporting
{
    class ScriptBuilder
    {
        private readonly IFilesManager _filesManager;
        private readonly string _scriptsTemplatesDirectory;

        /// <summary>
        /// Set only by SetScriptParameters. GenerateOptions writes maxZoom only while it is true.
        /// </summary>
        private bool _isZoomSupported;
        private string _exportDirectory;
        private string _templateDirectory;
        private ScriptType _scriptType;

        public List<ScriptType> AvailableScriptTypes { get; set; }
        public ScriptType ScriptType
        {
            get { return _scriptType; }
            // Setting the type also recomputes the template folder and the zoom flag, so it has to
            // be set before Build to affect the output.
            set
            {
                _scriptType = value;
                SetScriptParameters(_scriptType);
            }
        }


        public uint NumberOfVerticalFrames { get; set; }
        public uint NumberOfHorizontalFrames { get; set; }
        public string IndexHtmlFile
        {
            get { return ExportDirectory == null ? null : Path.Combine(ExportDirectory, "index.html"); }
        }

        public string ExportDirectory
        {
            get { return _exportDirectory;  }
            set
            {
                _exportDirectory = value;
                ScriptIsBuilt = false;
            }
        }

        public bool ScriptIsBuilt { get; set; }

        public string EmbedCode { get; set; }


        public bool InvertControl { get; set; }
        public decimal Speed { get; set; }
        public string PhotoId { get; set; }
        public string PhotoExtension { get; set; }
        public string Hint { get; set; }
        public int ExportZoomImageHeight { get; set; }
        public int ExportImageHeight { get; set; }

        public decimal Brake { get; set; }
        public bool ClickFreeEnabled { get; set; }
        public bool AutoStartEnabled { get; set; }
        public decimal Delay { get; set; }
        public decimal Duration { get; set; }
        public bool LoadingOnClick { get; set; }
        public bool OpeningEnabled { get; set; }
        public decimal OpeningDuration { get; set; }
        public decimal OpeningSpeed { get; set; }
        public bool PartTurn { get; set; }

        public ScriptBuilder(IFilesManager filesManager)
        {
            _filesManager = filesManager;
            // Templates are looked up beside the application's base directory, for example
            // BaseDirectory\ScriptsTemplates\SimpleRotateTemplate.
            _scriptsTemplatesDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ScriptsTemplates");
            AvailableScriptTypes = new List<ScriptType> {ScriptType.Simple, ScriptType.Advanced};
            ScriptType = ScriptType.Simple;
            EmbedCode = string.Empty;
        }

        public void Build()
        {
            if (ExportDirectory == null) 
                throw new ApplicationException("Export directory is undefined");
            // The order matters. index.html exists in the export folder only after the copy, and
            // UpdateEmbedCode reads it only once ScriptIsBuilt is set.
            CopyTemplateFiles();
            FixIndexHtmlFile();
            ScriptIsBuilt = true;
            UpdateEmbedCode();
        }

        private void UpdateEmbedCode()
        {
            if (ScriptIsBuilt && File.Exists(IndexHtmlFile))
                EmbedCode = File.ReadAllText(IndexHtmlFile);
        }

        public void OpenInBrowser()
        {
            if (ScriptIsBuilt && File.Exists(IndexHtmlFile))
                System.Diagnostics.Process.Start(IndexHtmlFile);
        }

        private void SetScriptParameters(ScriptType scriptType)
        {
            string scriptDirectoryName = string.Empty;
            // A type other than these two leaves the folder name empty, so the template path
            // becomes the ScriptsTemplates folder itself, and _isZoomSupported keeps its previous
            // value.
            switch (scriptType)
            {
                case ScriptType.Simple:
                    scriptDirectoryName = "SimpleRotateTemplate";
                    _isZoomSupported = false;
                    break;
                case ScriptType.Advanced:
                    scriptDirectoryName = "AdvancedRotateTemplate";
                    _isZoomSupported = true;
                    break;
            }
            _templateDirectory = Path.Combine(_scriptsTemplatesDirectory, scriptDirectoryName);
        }


        private void FixIndexHtmlFile()
        {
            // The copied index.html is rewritten in place. A null PhotoId or PhotoExtension makes
            // Replace remove that placeholder.
            string content = File.ReadAllText(IndexHtmlFile);

            content = content.Replace("[%IMAGE_ID%]", PhotoId);
            content = content.Replace("[%IMAGE_EXTENSION%]", PhotoExtension);
            content = content.Replace("[%OPTIONS%]", GenerateOptions());

            File.WriteAllText(IndexHtmlFile, content);
        }

        private void CopyTemplateFiles()
        {
            _filesManager.CopyDirectory(_templateDirectory, ExportDirectory);
        }

        /// <summary>
        /// Writes an option only when its value differs from the value compared against here, so
        /// default settings produce an empty string. Delay and duration are written only while
        /// autostart is on, and autostart itself is written only when it is off. The opening values
        /// need OpeningEnabled, which is never written.
        /// </summary>
        private string GenerateOptions()
        {
            var options = new List<string>();

            if (NumberOfHorizontalFrames != 60) options.Add(ConvertToJSOption("horizontalFrames", NumberOfHorizontalFrames));
            if (NumberOfVerticalFrames > 1) options.Add(ConvertToJSOption("verticalFrames", NumberOfVerticalFrames));
            if (InvertControl != false) options.Add(ConvertToJSOption("invertControl", InvertControl));
            if (Hint != string.Empty) options.Add(ConvertToJSOption("hint", Hint));

            if (Speed != 0.3m) options.Add(ConvertToJSOption("speed", Speed));
            // For example, heights of 2000 and 800 give 2.5, written as "maxZoom: 2.50". A ratio
            // within 0.01 of 2 is left out.
            if (_isZoomSupported && Math.Abs(GetMaxZoom() - 2) > 0.01m)  options.Add(ConvertToJSOption("maxZoom", GetMaxZoom()));
            
            if (Brake != 0.23m) options.Add(ConvertToJSOption("brake", Brake));
            if (ClickFreeEnabled != false) options.Add(ConvertToJSOption("clickFree", ClickFreeEnabled));
            
            if (AutoStartEnabled != true) options.Add(ConvertToJSOption("autostart", AutoStartEnabled));
            if (AutoStartEnabled)
            {
                if (Delay != 0) options.Add(ConvertToJSOption("delay", Delay));
                if (Duration != 0) options.Add(ConvertToJSOption("duration", Duration));
            }

            if (OpeningEnabled)
            {
                if (OpeningSpeed != 0) options.Add(ConvertToJSOption("openingSpeed", OpeningSpeed));
                if (OpeningDuration != 0) options.Add(ConvertToJSOption("openingDuration", OpeningDuration));
            }
            if (PartTurn != false) options.Add(ConvertToJSOption("partTurn", PartTurn));
            if (LoadingOnClick != false) options.Add(ConvertToJSOption("loadingOnClick", LoadingOnClick));

            // Every entry except the last gets a comma, and the entries are then joined with a
            // trailing space each: "a: 1," and "b: 2" become "a: 1, b: 2 ".
            for (int i = 0; i < options.Count - 1; i++)
            {
                options[i] += ',';
            }

            return options.Aggregate(string.Empty, (current, option) => current + option + ' ');
        }

        private decimal GetMaxZoom()
        {
            if (ExportImageHeight != 0)
            {
                // The ratio of the zoom export height to the normal export height is clamped to at
                // least 1: 600/800 gives 1, and a zero ExportImageHeight also gives 1.
                decimal result = (decimal)ExportZoomImageHeight/ExportImageHeight;
                if (result < 1) result = 1;
                return result;
            }
            else return 1m;
        }

        private string ConvertToJSOption(string name, decimal value)
        {
            // F formats with two decimals and a dot, so a Speed of 0.5 becomes "speed: 0.50".
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: {1:F}", name, value);
        }

        private string ConvertToJSOption(string name, uint value)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: {1}", name, value);
        }

        private string ConvertToJSOption(string name, bool value)
        {
            // bool.ToString gives True or False, which is lowercased here to the script literals
            // true and false.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: {1}", name,
                                 value.ToString(System.Globalization.CultureInfo.InvariantCulture).ToLower());
        }

        private string ConvertToJSOption(string name, string value)
        {
            // The value is wrapped in single quotes exactly as given.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: '{1}'", name, value);
        }
    }
}
