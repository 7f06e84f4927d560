/*
 * Holds the current camera controller, chosen through CameraType, and reports camera errors,
 * disposing errors, connection changes and saved photo files through events.
 */
using System;
using Jaldalix._3DMaker.Events;
using Jaldalix.CameraControllers;

namespace Jaldalix._3DMaker.Models.CameraControllers
{
    public interface ICameraManager
    {
        event EventHandler<ExceptionEventArgs> CameraError;
        event EventHandler<ExceptionEventArgs> DisposingError;
        event EventHandler ConnectionStatusChanged;
        /// <summary>
        /// Carries PathEventArgs, the same argument type as PhotoFileSaved of IPhotoFileSaver.
        /// </summary>
        event EventHandler<PathEventArgs> PhotoFileSaved;
        ICameraController CurrentCamera { get; }
        CameraType CameraType { get; set; }
        bool PhotosAutoSaveEnabled { get; set; }
        bool CanPhotosAutoSave { get; }
        void Dispose();
    }
}
