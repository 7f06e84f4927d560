/*
 * Starts Updater.exe from the application's folder, passing /A for a check the user asked for or
 * /S for a silent one. When the file is absent, nothing happens.
 */
using System.Diagnostics;
using System.IO;

namespace Jaldalix._3DMaker.Helpers
{
    internal class Updater : IUpdater
    {
        private readonly string _updaterExeFile;

        public Updater()
        {
            // Resolved against the executable's folder, whatever the current directory is.
            _updaterExeFile = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Updater.exe");
        }

        public void CheckUpdate()
        {
            Check("/A");
        }

        public void SilentCheckUpdate()
        {
            Check("/S");
        }

        private void Check(string parameter)
        {
            if(File.Exists(_updaterExeFile))
            {
                ProcessStartInfo info = new ProcessStartInfo(_updaterExeFile, parameter);
                // The process is started and not waited on, and its result is not read.
                Process.Start(info);
            }
        }
    }
}
