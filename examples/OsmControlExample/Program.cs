using System;
using System.Threading;
using OsmControl;

namespace OsmControlExample
{
    /// <summary>
    /// Sends one command string to the controller on a serial port and prints the log lines, the
    /// controller's replies and the percentage sent. Usage: OsmControlExample.exe PORT "A100>B20>"
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: OsmControlExample PORT COMMANDS, for example /dev/ttyUSB0 \"A100>B20>\"");
                return 2;
            }

            var sender = new CommandSenderSerialPortControl(args[0], 57600);
            var done = new ManualResetEvent(false);
            sender.LogInfoChanged += (s, e) => Console.WriteLine("log: " + e.InfoString);
            sender.TerminalInfoChanged += (s, e) => Console.Write(e.InfoString);
            sender.PercentageChanged += (s, e) =>
            {
                Console.WriteLine("sent: {0}%", e.InfoInt);
                if (e.InfoInt == 100) done.Set();
            };
            sender.CommandFailed += (s, e) => done.Set();

            if (!sender.OpenCom())
                return 1;

            sender.SendCommand(args[1]);
            // The sender ends its own thread when the last command is answered, when the
            // controller does not reply within the timeout, or on an error.
            done.WaitOne(TimeSpan.FromSeconds(30));
            sender.CloseCom();
            return 0;
        }
    }
}
