using System;
using System.Collections.Generic;
using System.Threading;
using OsmControl;
using Xunit;

namespace Jaldalix.Tests
{
    public class OsmControlTests
    {
        [Fact]
        public void OpenComOnAMissingPortReturnsFalseAndLogsIt()
        {
            var port = new SerialPortControl("/dev/ttyJaldalixMissing", 57600);
            var log = new List<string>();
            port.LogInfoChanged += (s, e) => log.Add(e.InfoString);

            Assert.False(port.OpenCom());
            Assert.Equal(new[] { "Ошибка. Невозможно открыть порт /dev/ttyJaldalixMissing." }, log);
        }

        [Fact]
        public void SendCommandOnAClosedPortLogsTheErrorAndEndsTheSend()
        {
            var sender = new CommandSenderSerialPortControl("/dev/ttyJaldalixMissing", 57600);
            var failed = new ManualResetEvent(false);
            var percentages = new List<int>();
            sender.LogInfoChanged += (s, e) => { if (e.InfoString.StartsWith("Ошибка: ")) failed.Set(); };
            sender.PercentageChanged += (s, e) => percentages.Add(e.InfoInt);

            sender.SendCommand("A100>B20>");

            Assert.True(failed.WaitOne(TimeSpan.FromSeconds(10)));
            // The sender thread aborts itself on the error, so no command is counted as sent.
            Thread.Sleep(1500);
            Assert.Empty(percentages);
        }
    }
}
