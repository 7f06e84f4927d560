/*
 * Offers two update checks, a plain one and a silent one.
 */
namespace Jaldalix._3DMaker.Helpers
{
    public interface IUpdater
    {
        void CheckUpdate();
        void SilentCheckUpdate();
    }
}
