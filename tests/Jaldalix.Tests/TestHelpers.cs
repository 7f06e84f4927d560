using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SimpleMvvmToolkit;
using Xunit;

// The view models talk through one process-wide message bus and the stand-ins read process-wide
// settings (the number of cameras, the attached devices), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jaldalix.Tests
{
    /// <summary>
    /// Sends and hears messages on the view models' bus, as another view model would.
    /// </summary>
    internal class MessageProbe : ViewModelBase<MessageProbe>
    {
        public void Send(string token, NotificationEventArgs e)
        {
            SendMessage(token, e);
        }

        public void Send<T>(string token, T data)
        {
            SendMessage(token, new NotificationEventArgs<T>(null, data));
        }

        public List<T> Hear<T>(string token)
        {
            var heard = new List<T>();
            RegisterToReceiveMessages<T>(token, (sender, args) => { lock (heard) heard.Add(args.Data); });
            return heard;
        }
    }

    internal static class Wait
    {
        public static void Until(Func<bool> condition, string what, int seconds = 20)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException("Waited in vain for " + what);
                Thread.Sleep(20);
            }
        }
    }

    internal static class TempDirectory
    {
        public static string Create()
        {
            var directory = Path.Combine(Path.GetTempPath(), "Jaldalix.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
