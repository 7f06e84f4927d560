/*
 * Ninject module that registers ScriptBuilder so the container resolves it as its own concrete
 * type.
 */
using Jaldalix._3DMaker.Models.Exporting;
using Ninject.Modules;

namespace Jaldalix._3DMaker.Ioc
{
    class ScriptBuilderConfigurationModule : NinjectModule
    {
        public override void Load()
        {
            Bind<ScriptBuilder>().ToSelf();
        }
    }
}
