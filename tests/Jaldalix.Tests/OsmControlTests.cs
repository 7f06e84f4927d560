/*
 * Tests the serial port classes of the OsmControl namespace. They cover opening a port that does
 * not exist, sending on a closed port, and, through PseudoTerminalController, the
 * character-by-character exchange with a motion controller: progress, an error reply and a send
 * cut short by another. The pseudo-terminal tests call libc and reach into Mono's SerialPort
 * internals, so they need both.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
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
            // The device path does not exist, so the open has to fail.
            var port = new SerialPortControl("/dev/ttyJaldalixMissing", 57600);
            var log = new List<string>();
            port.LogInfoChanged += (s, e) => log.Add(e.InfoString);

            Assert.False(port.OpenCom());
            // Exactly one log line is expected: the port-open error, naming the path.
            Assert.Equal(new[] { "Ошибка. Невозможно открыть порт /dev/ttyJaldalixMissing." }, log);
        }

        [Fact]
        public void SendCommandOnAClosedPortLogsTheErrorAndEndsTheSend()
        {
            var sender = new CommandSenderSerialPortControl("/dev/ttyJaldalixMissing", 57600);
            var failed = new ManualResetEvent(false);
            var percentages = new List<int>();
            // A log line starting with the error prefix marks the failure, and the percentages are
            // gathered to show none follow.
            sender.LogInfoChanged += (s, e) => { if (e.InfoString.StartsWith("Ошибка: ")) failed.Set(); };
            sender.PercentageChanged += (s, e) => percentages.Add(e.InfoInt);

            sender.SendCommand("A100>B20>");

            Assert.True(failed.WaitOne(TimeSpan.FromSeconds(10)));
            // The sender thread aborts itself on the error, so no command is counted as sent.
            Thread.Sleep(1500);
            Assert.Empty(percentages);
        }

        [Fact]
        public void EachCommandIsSentACharacterAtATimeAndCountedOnceAnswered()
        {
            using (var controller = new PseudoTerminalController())
            {
                // Each character is echoed; the last one of the program gets the completion message.
                var sender = controller.Connect(received => received.EndsWith("B2#") ? "end" : received.Substring(received.Length - 1));
                var percentages = new List<int>();
                var failures = 0;
                sender.PercentageChanged += (s, e) => { lock (percentages) percentages.Add(e.InfoInt); };
                sender.CommandFailed += (s, e) => failures++;
                // With '#' as separator, "A1#B2#" is two commands. Each answered command raises
                // its share of the program: 1 of 2 = 50, then 2 of 2 = 100.
                sender.Separator = '#';

                sender.SendCommand("A1#B2#");
                Wait.Until(() => { lock (percentages) return percentages.Count == 2; }, "the first program");
                // The array form sends its entries as they are, '>' included. The empty entry
                // sends nothing and is not counted, so this program again gives 50 and 100.
                sender.SendCommand(new[] { "C3>", "", "D4>" });
                Wait.Until(() => { lock (percentages) return percentages.Count == 4; }, "the second program");

                Assert.Equal("A1#B2#C3>D4>", controller.Received);
                Assert.Equal(new[] { 50, 100, 50, 100 }, percentages);
                Assert.Equal(0, failures);
            }
        }

        [Theory]
        [InlineData("A1>", "A1>FN>")]
        [InlineData("A1>B2>", "A1>B2>FN>")]
        public void AnErrorReplySendsTheResetCommandAndReportsTheFailure(string failing, string sent)
        {
            using (var controller = new PseudoTerminalController())
            {
                // The controller answers "e6" instead of an echo once the received text equals the
                // failing text, either after the first command or after both. The expected text
                // shows the sender then sends FN> and raises CommandFailed; when the first command
                // fails, B2> is never sent.
                var sender = controller.Connect(received => received == failing ? "e6" : received.Substring(received.Length - 1));
                var failed = new ManualResetEvent(false);
                sender.CommandFailed += (s, e) => failed.Set();

                sender.SendCommand("A1>B2>");

                Assert.True(failed.WaitOne(TimeSpan.FromSeconds(10)), "CommandFailed was not raised");
                Assert.Equal(sent, controller.Received);
            }
        }

        [Fact]
        public void ASecondSendAbortsTheOneStillWaitingForItsReply()
        {
            using (var controller = new PseudoTerminalController())
            {
                // The first character is not answered, so the first send waits for it.
                var sender = controller.Connect(received => received == "A" ? null : received.Substring(received.Length - 1));
                var percentages = new List<int>();
                sender.PercentageChanged += (s, e) => { lock (percentages) percentages.Add(e.InfoInt); };

                sender.SendCommand("A1>");
                Wait.Until(() => controller.Received == "A", "the first character");
                // This is sent while the first program still waits for its reply. The expected
                // "AB2>" shows the rest of A1> is never sent, and the single 100 belongs to the
                // second program's only command.
                sender.SendCommand("B2>");
                Wait.Until(() => { lock (percentages) return percentages.Count == 1; }, "the second send");

                Assert.Equal("AB2>", controller.Received);
                Assert.Equal(new[] { 100 }, percentages);
            }
        }

        /// <summary>
        /// The motion controller at the far end of a pseudo-terminal. It answers each character
        /// with what the reply function gives for all received so far (nothing for null) and,
        /// because Mono's SerialPort never raises DataReceived, raises it on the sender's port as
        /// the serial driver does.
        /// </summary>
        private sealed class PseudoTerminalController : IDisposable
        {
            /// <summary>
            /// Private members, static or instance, of Mono's serial classes are reached through
            /// reflection.
            /// </summary>
            private const BindingFlags Private = BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic;
            /// <summary>
            /// SerialPort's own method that raises DataReceived; Answer calls it with null event
            /// arguments.
            /// </summary>
            private static readonly MethodInfo RaiseDataReceived = typeof(SerialPort).GetMethod("OnDataReceived",
                Private, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
            /// <summary>
            /// The master side of a new pseudo-terminal, opened when the controller is built; the
            /// sender gets the slave side.
            /// </summary>
            private readonly int _master = posix_openpt(0x102); // O_RDWR | O_NOCTTY
            /// <summary>
            /// Every character the controller has read. It is locked because the answering thread
            /// appends to it while tests read Received.
            /// </summary>
            private readonly StringBuilder _received = new StringBuilder();
            private CommandSenderSerialPortControl _sender;
            private Thread _answering;

            public string Received
            {
                get { lock (_received) return _received.ToString(); }
            }

            public CommandSenderSerialPortControl Connect(Func<string, string> reply)
            {
                // grantpt and unlockpt must run before the slave side can be opened. ptsname gives
                // the slave's path, which is copied at once into a managed string.
                grantpt(_master);
                unlockpt(_master);
                _sender = new CommandSenderSerialPortControl(Marshal.PtrToStringAnsi(ptsname(_master)), 57600);
                // Mono's SerialPort.Open also sets the DTR line, which a pseudo-terminal does not
                // have, so the port is opened here as Open does, but for that step.
                var streamType = typeof(SerialPort).Assembly.GetType("System.IO.Ports.SerialPortStream");
                var stream = FormatterServices.GetUninitializedObject(streamType);
                var fd = streamType.GetMethod("open_serial", Private).Invoke(null, new object[] { _sender.PortName });
                streamType.GetMethod("set_attributes", Private).Invoke(null, new[] { fd, _sender.BaudRate, _sender.Parity, _sender.DataBits, _sender.StopBits, Handshake.None });
                streamType.GetField("fd", Private).SetValue(stream, fd);
                // -1 is SerialPort.InfiniteTimeout, so reads and writes on the stream wait without
                // limit.
                streamType.GetField("read_timeout", Private).SetValue(stream, -1);
                streamType.GetField("write_timeout", Private).SetValue(stream, -1);
                typeof(SerialPort).GetField("stream", Private).SetValue(_sender.SerialPort, stream);
                // This marks the port open, so SerialPort uses the stream set just above as its
                // own.
                typeof(SerialPort).GetField("is_open", Private).SetValue(_sender.SerialPort, true);
                // A background thread, so a read that is still blocked does not keep the process
                // alive.
                _answering = new Thread(() => Answer(reply)) { IsBackground = true };
                _answering.Start();
                return _sender;
            }

            private void Answer(Func<string, string> reply)
            {
                var character = new byte[1];
                // Reading one byte at a time gives each character its own reply. Any read that
                // does not return exactly one byte ends the loop.
                while (read(_master, character, (IntPtr)1) == 1)
                {
                    string answer;
                    // The reply is computed under the lock, from the same text that Received
                    // shows.
                    lock (_received) answer = reply(_received.Append((char)character[0]).ToString());
                    if (answer == null) continue;
                    write(_master, Encoding.ASCII.GetBytes(answer), (IntPtr)answer.Length);
                    while (_sender.SerialPort.BytesToRead < answer.Length) Thread.Sleep(1);
                    RaiseDataReceived.Invoke(_sender.SerialPort, new object[] { null });
                }
            }

            /// <summary>
            /// Closing the port ends the answering thread's read; the terminal is closed only then,
            /// so that its number, when given to the next one, is not read from here.
            /// </summary>
            public void Dispose()
            {
                _sender.CloseCom();
                _answering.Join();
                close(_master);
            }

            /// <summary>
            /// libc calls for the pseudo-terminal. read and write take their count as IntPtr
            /// because the C functions take a pointer-sized size_t.
            /// </summary>
            [DllImport("libc")] private static extern int posix_openpt(int flags);
            [DllImport("libc")] private static extern int grantpt(int fd);
            [DllImport("libc")] private static extern int unlockpt(int fd);
            [DllImport("libc")] private static extern IntPtr ptsname(int fd);
            [DllImport("libc")] private static extern int read(int fd, byte[] buffer, IntPtr count);
            [DllImport("libc")] private static extern int write(int fd, byte[] buffer, IntPtr count);
            [DllImport("libc")] private static extern int close(int fd);
        }
    }
}
