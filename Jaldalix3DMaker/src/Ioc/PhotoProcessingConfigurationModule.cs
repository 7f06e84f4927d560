/*
 * Registers the photo-processing bindings for Ninject. Each interface gets a new instance per
 * request, except IPhotoManager, which is one shared instance for the kernel's lifetime.
 */
using Ninject.Modules;
using Jaldalix._3DMaker.Helpers;
using Jaldalix._3DMaker.Models.PhotoProcessing;

namespace Jaldalix._3DMaker.Ioc
{
    class PhotoProcessingConfigurationModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IPhotoCommandProcessor>().To<PhotoCommandProcessor>();
            Bind<IBatchPhotoCommandProcessor>().To<BatchPhotoCommandProcessor>();
            Bind<IFilesManager>().To<FilesManager>();
            Bind<IPhotoManager>().To<PhotoManager>().InSingletonScope();
            Bind<IFileTypeAnalyzer>().To<FileTypeAnalyzer>();
        }
    }
}
