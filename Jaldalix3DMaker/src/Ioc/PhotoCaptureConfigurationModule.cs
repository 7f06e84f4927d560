using Ninject.Modules;
using Jaldalix.PhotoReelDevicesControl.Factories;
using Jaldalix.PhotoReelDevicesControl.Models;
using Jaldalix.PhotoReelDevicesControl.PhotoReelDevices;

namespace Jaldalix._3DMaker.Ioc
{
    /// <summary>
    /// The device builder bound here is the one that DebugPhotoCaptureConfigurationModule
    /// replaces with the mock.
    /// </summary>
    class PhotoCaptureConfigurationModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IPhotoReelDeviceBuilder>().To<PhotoReelDeviceBuilder>();
            // One controller drives the devices for the whole program.
            Bind<IPhotoReelDevicesController>().To<PhotoReelDevicesController>().InSingletonScope();
            Bind<ICalibrator>().To<Calibrator>();
        }
    }
}
