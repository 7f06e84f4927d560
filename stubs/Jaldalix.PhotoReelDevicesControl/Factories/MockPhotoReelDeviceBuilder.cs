// Stand-in for the mock device builder of the PhotoReel device library, used by the debug
// configuration: it always gives both simulated devices, whatever the environment says.
using Jaldalix.PhotoReelDevicesControl.PhotoReelDevices;

namespace Jaldalix.PhotoReelDevicesControl.Factories
{
    public class MockPhotoReelDeviceBuilder : IPhotoReelDeviceBuilder
    {
        public TurnTable BuildTurnTable()
        {
            return new TurnTable();
        }

        public Crane BuildCrane()
        {
            return new Crane();
        }
    }
}
