/*
 * Lets a source announce loaded photos through the PhotoLoaded event.
 */
using Jaldalix.CameraControllers.Events;

namespace Jaldalix.CameraControllers
{
    public interface IPhotoLoader
    {
        event PhotoLoadedHandler PhotoLoaded;
    }
}
