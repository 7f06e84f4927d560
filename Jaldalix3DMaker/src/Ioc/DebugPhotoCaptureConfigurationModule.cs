/*
 * Ninject module that, when loaded, replaces the photo reel device builder binding with the mock
 * builder.
 */
using Ninject.Modules;
using Jaldalix.PhotoReelDevicesControl.Factories;

namespace Jaldalix._3DMaker.Ioc
{
    class DebugPhotoCaptureConfigurationModule : NinjectModule
    {
        public override void Load()
        {
            Rebind<IPhotoReelDeviceBuilder>().To<MockPhotoReelDeviceBuilder>();
        }
    }
}
