/*
 * Serializable settings root that groups one settings object per area of the application.
 * PhotoCaptureSettings holds the pauses before and after each snapshot and the horizontal and
 * vertical frame counts.
 */
using System;
using Jaldalix._3DMaker.Services;


namespace Jaldalix._3DMaker.Models.Settings
{
    [Serializable]
    public class Settings
    {
        public CameraManagerSettings CameraManagerSettings { get; set; }
        public PhotoCaptureSettings PhotoCaptureSettings { get; set; }
        public ScriptBuilderSettings ScriptBuilderSettings { get; set; }
        public PhotoProcessorSettings PhotoProcessorSettings { get; set; }
    }

    [Serializable]
    public class PhotoCaptureSettings
    {
        public double PauseBeforeSnapshot { get; set; }
        public double PauseAfterSnapshot { get; set; }
        public uint NumberOfHorizontalFrames { get; set; }
        public uint NumberOfVerticalFrames { get; set; }
    }
}
