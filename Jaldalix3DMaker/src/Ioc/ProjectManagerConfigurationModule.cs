using Ninject.Modules;
using Jaldalix._3DMaker.Models.Projects;

namespace Jaldalix._3DMaker.Ioc
{
    class ProjectManagerConfigurationModule : NinjectModule
    {
        public override void Load()
        {
            // One project manager: the parts that only read the project get the same instance
            // as the one that creates and opens projects.
            Bind<IProjectManager, IProjectProvider>().To<ProjectManager>().InSingletonScope();
        }
    }
}
