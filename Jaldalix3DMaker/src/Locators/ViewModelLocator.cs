/*
 * Builds a single Ninject kernel from the view-model and feature configuration modules. It exposes
 * one property per view model, each resolving that type from the kernel on every read. Whether
 * repeated reads return the same object depends on the scopes bound in those modules, not on this
 * class.
 */
using Ninject;
using Jaldalix._3DMaker.Ioc;
using Jaldalix._3DMaker.ViewModels;


namespace Jaldalix._3DMaker.Locators
{
    class ViewModelLocator
    {
        private const bool PhotoCaptureIsDebug = false;
        /// <summary>
        /// Created once in the constructor. Every property getter depends on it.
        /// </summary>
        private readonly IKernel _kernel;

        public MainViewModel MainViewModel
        {
            get { return _kernel.Get<MainViewModel>(); }
        }

        public LogOutputViewModel LogOutputViewModel
        {
            get { return _kernel.Get<LogOutputViewModel>(); }
        }

        public PhotoCaptureViewModel PhotoCaptureViewModel
        {
            get { return _kernel.Get<PhotoCaptureViewModel>(); }
        }

        public CameraManagerViewModel CameraManagerViewModel
        {
            get { return _kernel.Get<CameraManagerViewModel>(); }
        }

        public PhotoProcessorViewModel PhotoProcessorViewModel
        {
            get { return _kernel.Get<PhotoProcessorViewModel>(); }
        }

        public ScriptBuilderViewModel ScriptBuilderViewModel
        {
            get { return _kernel.Get<ScriptBuilderViewModel>(); }
        }

        public ProjectManagerViewModel ProjectManagerViewModel
        {
            get { return _kernel.Get<ProjectManagerViewModel>(); }
        }

        public CalibrationWizardViewModel CalibrationWizardViewModel
        {
            get { return _kernel.Get<CalibrationWizardViewModel>(); }
        }

        public SettingsStorageViewModel SettingsStorageViewModel
        {
            get { return _kernel.Get<SettingsStorageViewModel>(); }
        }

        public ViewModelLocator()
        {
            _kernel = new StandardKernel(new ViewModelConfigurationModule(), 
                                         new PhotoCaptureConfigurationModule(),
                                         new ProjectManagerConfigurationModule(),
                                         new CameraManagerConfigurationModule(),
                                         new PhotoProcessingConfigurationModule(),
                                         new ScriptBuilderConfigurationModule());
            // When PhotoCaptureIsDebug is true, the debug photo-capture module is loaded on top of
            // the others after the kernel is built.
            if (PhotoCaptureIsDebug)     _kernel.Load(new DebugPhotoCaptureConfigurationModule());
        }
    }
}
