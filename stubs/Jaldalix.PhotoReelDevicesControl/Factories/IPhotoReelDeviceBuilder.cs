// Stand-in for the device builder interface of the PhotoReel device library: it builds the
// simulated devices that are attached.
using Jaldalix.PhotoReelDevicesControl.PhotoReelDevices;

namespace Jaldalix.PhotoReelDevicesControl.Factories
{
    public interface IPhotoReelDeviceBuilder
    {
        /// <summary>
        /// Returns a new turntable, or null when none is attached. Throws NotSupportedException
        /// when the attached devices are a configuration that cannot be used.
        /// </summary>
        TurnTable BuildTurnTable();

        /// <summary>
        /// Returns a new crane, or null when none is attached. Throws NotSupportedException when
        /// the attached devices are a configuration that cannot be used.
        /// </summary>
        Crane BuildCrane();
    }
}
