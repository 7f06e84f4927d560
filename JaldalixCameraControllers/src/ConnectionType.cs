/*
 * Lists the two ways a camera can be connected: USB or a shutter cable.
 */
namespace Jaldalix.CameraControllers
{
	public enum ConnectionType
	{
		USB,
		ShutterCable
	}
}
