/*
 * Serializable holder for photo quality and export options; it only stores values and applies no
 * ranges or defaults.
 */
using System;
using Jaldalix._3DMaker.Models.PhotoProcessing;

namespace Jaldalix._3DMaker.Models.Settings
{
    [Serializable]
    public class PhotoProcessorSettings
    {
        public int QualityLevel { get; set; }

        public int ExportWidth { get; set; }

        public int ExportZoomWidth { get; set; }

        public bool CopyingToOriginalsDirectoryEnabled { get; set; }

        public GraphicFormat ExportFormat { get; set; }
    }
}
