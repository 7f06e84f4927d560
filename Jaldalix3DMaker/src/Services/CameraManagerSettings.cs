using System;
using Jaldalix._3DMaker.Models.CameraControllers;

namespace Jaldalix._3DMaker.Services
{
    /// <summary>
    /// The chosen camera and whether its photos are saved automatically. Serialized with the
    /// other settings.
    /// </summary>
    [Serializable]
    public class CameraManagerSettings
    {
        public CameraType CameraType { get; set; }
        public bool PhotosAutoSaveEnabled { get; set; }
    }
}
