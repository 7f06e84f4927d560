// Stand-in for the updater program (Updater.exe) and its update server: no update server is
// reachable from here, so it only says so. /A is the check that the user asks for, /S the silent
// check at start.
using System;

namespace Updater
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var parameter = args.Length > 0 ? args[0] : "/A";
            Console.WriteLine("No update server is reachable, so no update was looked for ({0}).", parameter);
            return 1;
        }
    }
}
