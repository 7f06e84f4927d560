/*
 * Saves photos to files using the photo loader it is given, can be switched on and off, and raises
 * an event with each saved path.
 */
using System;
using Jaldalix._3DMaker.Events;
using Jaldalix.CameraControllers;

namespace Jaldalix._3DMaker.Models.CameraControllers
{
    public interface IPhotoFileSaver
    {
        event EventHandler<PathEventArgs> PhotoFileSaved;
        bool IsEnabled { get; set; }
        void SetPhotoLoader(IPhotoLoader photoLoader);
    }
}
