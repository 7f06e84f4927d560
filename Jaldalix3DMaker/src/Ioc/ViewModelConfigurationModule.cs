/*
 * Ninject bindings for the application's view models and services. Each view model is bound to
 * itself as a singleton, so every request for it from the kernel shares one instance. Services
 * bound without a scope use Ninject's default transient scope and get a new instance per request.
 */
using Ninject.Modules;
using Jaldalix._3DMaker.Dialogs;
using Jaldalix._3DMaker.Helpers;
using Jaldalix._3DMaker.Models.Settings;
using Jaldalix._3DMaker.ViewModels;
using Jaldalix._3DMaker.Properties;

namespace Jaldalix._3DMaker.Ioc
{
    internal class ViewModelConfigurationModule : NinjectModule
    {
        public override void Load()
        {
            Bind<MainViewModel>().ToSelf().InSingletonScope();
            Bind<LogOutputViewModel>().ToSelf().InSingletonScope();
            Bind<PhotoCaptureViewModel>().ToSelf().InSingletonScope();
            Bind<ProjectManagerViewModel>().ToSelf().InSingletonScope();
            Bind<CameraManagerViewModel>().ToSelf().InSingletonScope();
            Bind<PhotoProcessorViewModel>().ToSelf().InSingletonScope();
            Bind<ScriptBuilderViewModel>().ToSelf().InSingletonScope();
            Bind<CalibrationWizardViewModel>().ToSelf().InSingletonScope();
            // The default working directory name from the resources is passed to the provider's
            // constructor.
            Bind<ISelectedProjectFileProvider>().To<SelectedProjectFileProvider>()
                .WithConstructorArgument(Resources.DefaultWorkingDirectoryName);
            Bind<IUserNotificationsProvider>().To<UserNotificationsProvider>();
            Bind<ISelectedImageFilesProvider>().To<SelectedImageFilesProvider>();
            Bind<IUpdater>().To<Updater>();
            // Singleton so every consumer reads and writes the same settings instance, which also
            // receives the working directory name.
            Bind<ISettingsStorage>().To<SettingsStorage>().InSingletonScope()
                .WithConstructorArgument(Resources.DefaultWorkingDirectoryName);
        }
    }
}
