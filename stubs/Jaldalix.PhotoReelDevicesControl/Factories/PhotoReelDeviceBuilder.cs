// Stand-in for the device builder of the PhotoReel device library: the devices are simulated.
// Which ones are attached is read from the environment variable JALDALIX_DEVICES at each build:
// "turntable,crane" (the default when unset or empty), "turntable", "crane" or "none".
using System;
using System.Linq;
using Jaldalix.PhotoReelDevicesControl.PhotoReelDevices;

namespace Jaldalix.PhotoReelDevicesControl.Factories
{
    public class PhotoReelDeviceBuilder : IPhotoReelDeviceBuilder
    {
        public const string DevicesVariable = "JALDALIX_DEVICES";

        #region IPhotoReelDeviceBuilder implementation

        public TurnTable BuildTurnTable()
        {
            return IsAttached("turntable") ? new TurnTable() : null;
        }

        public Crane BuildCrane()
        {
            return IsAttached("crane") ? new Crane() : null;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Names are compared without case and spaces, in any order. Any name other than
        /// "turntable" and "crane" (or "none" alone) throws NotSupportedException.
        /// </summary>
        private static bool IsAttached(string device)
        {
            var value = Environment.GetEnvironmentVariable(DevicesVariable);
            if (string.IsNullOrWhiteSpace(value))
                value = "turntable,crane";
            var names = value.ToLowerInvariant().Split(',').Select(name => name.Trim()).ToArray();
            if (names.Length == 1 && names[0] == "none")
                return false;
            if (names.Any(name => name != "turntable" && name != "crane"))
                throw new NotSupportedException("Unsupported device configuration: " + value);
            return names.Contains(device);
        }

        #endregion
    }
}
