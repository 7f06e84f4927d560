/*
 * Contract for a camera: a connection flag with a change event, a model name and a snapshot
 * trigger.
 */
using System;
using Jaldalix.CameraControllers.Events;

namespace Jaldalix.CameraControllers
{
	public interface ICameraController
	{
		event EventHandler ConnectionStatusChanged;
		bool IsConnected { get; }
		string ModelName { get; }
		void MakeSnapshot();
	}
}
