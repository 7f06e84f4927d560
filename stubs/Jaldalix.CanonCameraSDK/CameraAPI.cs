// Stand-in for the Canon camera SDK wrapper (Jaldalix.CanonCameraSDK): the camera is a device, so
// the cameras are simulated. How many are attached is read from the environment variable
// JALDALIX_CANON_CAMERAS on every GetCameras call (default 1; 0 means none).
using System;
using System.Collections.Generic;
using Jaldalix.CanonCameraSDK.Exceptions;

namespace Jaldalix.CanonCameraSDK
{
    public class CameraAPI
    {
        public const string CamerasVariable = "JALDALIX_CANON_CAMERAS";

        private static readonly CameraAPI _instance = new CameraAPI();
        private bool _isInitialized;

        public static CameraAPI Instance
        {
            get { return _instance; }
        }

        private CameraAPI()
        {
        }

        public void Initialize()
        {
            _isInitialized = true;
        }

        /// <summary>
        /// Every call gives new Camera objects, as the SDK does after a reconnection.
        /// </summary>
        public List<Camera> GetCameras()
        {
            if (!_isInitialized)
                throw new CameraException("SDK is not initialized");

            int count;
            if (!int.TryParse(Environment.GetEnvironmentVariable(CamerasVariable), out count))
                count = 1;

            var cameras = new List<Camera>();
            for (int i = 1; i <= count; i++)
                cameras.Add(new Camera("Canon EOS #" + i));
            return cameras;
        }

        public void Dispose()
        {
            _isInitialized = false;
        }
    }
}
