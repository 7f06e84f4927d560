/*
 * Ninject bindings for the camera parts: the manager is one shared instance, while the factory and
 * the photo file saver come new for each request.
 */
using Ninject.Modules;
using Jaldalix._3DMaker.Models.CameraControllers;

namespace Jaldalix._3DMaker.Ioc
{
    class CameraManagerConfigurationModule : NinjectModule
    {
        public override void Load()
        {
            // One camera manager holds the only camera controller.
            Bind<ICameraManager>().To<CameraManager>().InSingletonScope();
            Bind<ICameraFactory>().To<CameraFactory>();
            Bind<IPhotoFileSaver>().To<PhotoFileSaver>();
        }
    }
}
