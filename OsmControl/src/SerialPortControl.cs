/*
 * Wraps a System.IO.Ports.SerialPort so callers can find, choose, open and close a COM port, and
 * reports status changes as text through LogMessage and the LogInfoChanged event.
 * CommandSenderSerialPortControl builds on it to send command strings to a controller on a
 * background thread, one character at a time. After each character the thread blocks on a
 * ManualResetEvent until the DataReceived handler has read the reply, checked it for error codes
 * and set the event. A one-shot timer started before each write aborts the thread if no reply
 * comes in time. On an error reply the thread sends ResetCommand, raises CommandFailed and stops.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace OsmControl
{
    public class SerialPortControl
    {
        /// <summary>
        /// Raised by FindCom: NoPort when no port name is found, AnotherPortIsAvalible when the
        /// requested port is missing and the first found port is taken instead, and PortIsAvailable
        /// when the requested port exists.
        /// </summary>
        public event EventHandler NoPort;
        public event EventHandler AnotherPortIsAvalible;
        public event EventHandler PortIsAvailable;
        public event StringChangedHandler LogInfoChanged; 

        /// <summary>
        /// These properties read and write the wrapped SerialPort directly, so they act on whatever
        /// instance the SerialPort property currently holds.
        /// </summary>
        public string PortName
        {
            get { return _serialPort.PortName; }
            set
            {
                _serialPort.PortName = value; 
            }
        }
        public int BaudRate
        {
            get { return _serialPort.BaudRate; }
            set
            {
                _serialPort.BaudRate = value; 
            }
        }

        public StopBits StopBits
        {
            get { return _serialPort.StopBits; }
            set
            {
                _serialPort.StopBits = value; 
            }
        }
        public Parity Parity
        {
            get { return _serialPort.Parity; }
            set
            {
                _serialPort.Parity = value; 
            }
        }
        public int DataBits
        {
            get { return _serialPort.DataBits; }
            set
            {
                _serialPort.DataBits = value; 
            }
        }
        public int ReadTimeout
        {
            get { return _serialPort.ReadTimeout; }
            set
            {
                _serialPort.ReadTimeout = value; 
            }
        }
        public int WriteTimeout
        {
            get { return _serialPort.WriteTimeout; }
            set
            {
                _serialPort.WriteTimeout = value; 
            }
        }

        private string _logMessage;
        /// <summary>
        /// The setter raises LogInfoChanged synchronously on the setting thread, which can be the
        /// caller, the sender thread, the timer's thread or the port's receive thread, so handlers
        /// cannot count on running on a UI thread.
        /// </summary>
        public string LogMessage
        {
            get { return _logMessage;  }
            set
            {
                _logMessage = value;
                if(LogInfoChanged!=null) LogInfoChanged(this, new StringChangedEvent(value));
            } 
        }

        /// <summary>
        /// Built with COM1, 57600 baud, even parity and 8 data bits; the constructors overwrite
        /// name and baud, so parity and data bits keep these values unless the five-argument
        /// constructor sets them.
        /// </summary>
        private SerialPort _serialPort = new SerialPort("COM1", 57600, Parity.Even, 8);
        public SerialPort SerialPort
        {
            get { return _serialPort; }
            set { _serialPort = value; }
        }

        /// <summary>
        /// FindCom replaces this list only when at least one port is found, so an unsuccessful
        /// search leaves the previous list in place.
        /// </summary>
        private List<string> _availablePortsNames = new List<string>();  
        public List<string> AvailablePortsNames
        {
            get { return _availablePortsNames; }
            private set { _availablePortsNames = value; }
        }

        public SerialPortControl() : this("COM1", 57600)
        {
        }

        public SerialPortControl(string portName, int baudRate)
        {
            PortName = portName;
            BaudRate = baudRate;
            // -1 is SerialPort.InfiniteTimeout, so reads and writes wait without limit unless the
            // four-argument constructor replaces these values.
            ReadTimeout = -1;
            WriteTimeout = -1;
            // Seeds the list with the chosen name, so it is not empty before any search.
            AvailablePortsNames.Add(PortName);
        }

        public SerialPortControl(string portName, int baudRate, int readTimeout, int writeTimeout)
            : this(portName, baudRate)
        {
            ReadTimeout = readTimeout;
            WriteTimeout = writeTimeout;
        }

        public SerialPortControl(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
            : this(portName, baudRate)
        {
            Parity = parity;
            DataBits = dataBits;
            StopBits = stopBits;
        }

        /// <summary>
        /// Searches with COM1 as the preferred port.
        /// </summary>
        public List<string> FindCom()
        {
            return FindCom("COM1");
        }

        public List<string> FindCom(string selectedPort)
        {
            var comList = new List<string>();
            var names = SerialPort.GetPortNames();
            foreach (var name in names)
            {
                bool check = false;
                foreach (var c in name)
                {
                    // A name is kept whole only when every character is a digit or one of 'C', 'O'
                    // and 'M'; any other character anywhere makes the last character be cut off,
                    // so "COM12" is added as is while "COM3x" becomes "COM3".
                    if (!Char.IsNumber(c) & (c != 'C') & (c != 'O') & (c != 'M'))
                    {
                        check = true;
                    }
                }
                if (check)
                {
                    comList.Add(name.Substring(0, name.Length - 1));
                    // The public list is copied afresh after each name, so once the loop ends it
                    // holds all the names in comList.
                    AvailablePortsNames = new List<string>(comList);
                }
                else
                {
                    comList.Add(name);
                    AvailablePortsNames = new List<string>(comList);
                }
            }
            if (comList.Count == 0)
            {
                LogMessage = "На компьютере не обнаружено ни одного COM-порта. Проверьте наличие COM-порта и корректность установки драйверов.";
                if (NoPort != null) NoPort(this, new EventArgs());
            }
            else
            {
                // The requested name must equal an entry exactly; on a match it becomes PortName,
                // otherwise the first entry does, but only after AnotherPortIsAvalible has run, so
                // its handlers still see the old name.
                var selectedPortExists = false; 
                foreach (var name in comList)
                {
                    if (name == selectedPort) selectedPortExists = true; 
                }
                if (selectedPortExists)
                {
                    PortName = selectedPort;
                    if (PortIsAvailable != null) PortIsAvailable(this, new EventArgs());
                }
                else
                {
                    LogMessage = "Выбранный COM-порт не существует. Установлен первый доступный порт.";
                    if (AnotherPortIsAvalible != null) AnotherPortIsAvalible(this, new EventArgs());
                    PortName = comList[0];
                }
                
            }
            return comList;
        }
      
        public bool OpenCom()
        {
            // Any failure to open, such as a busy or absent port, is reported as false with a log
            // message rather than thrown; calling this on a port that is already open also ends in
            // the catch, because SerialPort rejects a name assignment while open.
            try
            {
                _serialPort.PortName = this.PortName;
                _serialPort.Open();
                LogMessage = "Порт " + _serialPort.PortName + " открыт.";
                return true;
            }
            catch (Exception)
            {
                LogMessage = "Ошибка. Невозможно открыть порт " + _serialPort.PortName + ".";
                return false;
            }
            
        }
        public bool CloseCom()
        {
            // Failures while closing are likewise logged and turned into false.
            try
            {
                _serialPort.Close();
                LogMessage = "Порт " + _serialPort.PortName + " закрыт.";
                return true;
            }
            catch (Exception)
            {
                LogMessage = "Ошибка. Невозможно закрыть порт " + _serialPort.PortName + ".";
                return false;
            }
        }
    }

    public class CommandSenderSerialPortControl : SerialPortControl
    {

        /// <summary>
        /// Set by the DataReceived handler and waited on by the sender thread, so sending proceeds
        /// one character per reply.
        /// </summary>
        private readonly ManualResetEvent _comDataReceived = new ManualResetEvent(false);

        /// <summary>
        /// The current sender thread; SendCommand replaces it and AbortSend aborts it.
        /// </summary>
        private Thread _cycle;

        /// <summary>
        /// Ends each command: SendCommand(string) splits on it and then appends it again to every
        /// piece.
        /// </summary>
        public char Separator { get; set; }

        private string _readExisting;
        public  event StringChangedHandler TerminalInfoChanged;
        /// <summary>
        /// Accumulates all received text; nothing in this class clears it.
        /// </summary>
        private string _readAllExisting;
		
        private string _terminalMessage;
        public  event IntChangedHandler PercentageChanged;
		
        private int _sentPercentage;
        public  event EventHandler CommandFailed;
        
		
		private bool _error;

        public string ResetCommand { get; set; }
        /// <summary>
        /// With this false the timer is never started, so a missing reply leaves the sender thread
        /// waiting without end.
        /// </summary>
        public bool AbortByTimeout { get; set; }
        public bool RepeatOnError { get; set; }
        /// <summary>
        /// In milliseconds, as the System.Timers.Timer Interval, which rejects zero or negative
        /// values; Load sets it to 1000.
        /// </summary>
        public double Timeout
        {
            get { return _timeoutTimer.Interval; }
            set { _timeoutTimer.Interval = value; }
        }
        private readonly System.Timers.Timer _timeoutTimer = new System.Timers.Timer(500);

        public string TerminalMessage
        {
            get { return _terminalMessage; }
            set 
            {
                _terminalMessage = value;
                if(TerminalInfoChanged!=null) TerminalInfoChanged(this, new StringChangedEvent(value));
            }
        }

        /// <summary>
        /// Set after each completed command to completed*100/count with integer division, so 3 of 4
        /// commands gives 75.
        /// </summary>
        public int SentPercentage
        {
            get { return _sentPercentage; }
            set
            {
                _sentPercentage = value;
                 if(PercentageChanged!=null)  PercentageChanged(this, new IntChangedEvent(value));
            }
        }

        public string ReadAllExisting
        {
            get { return _readAllExisting; }
        }

        /// <summary>
        /// The setter only moves _error from false to true; ErrorClear at the start of each send
        /// list is what resets it, so one bad reply marks the whole list.
        /// </summary>
        public bool Error
        {
            get { return _error; }
            set
            {
                if (value) { _error = true; }
            }
        }
        //Constructors

        public CommandSenderSerialPortControl()
        {
            // The parameterless form uses the base defaults, COM1 at 57600 baud.
            Load();
        }

        public CommandSenderSerialPortControl(string portName, int baudRate) : base(portName, baudRate)
        {
            Load();
        }

        public CommandSenderSerialPortControl(string portName, int baudRate, int readTimeout, int writeTimeout) : base(portName, baudRate, readTimeout, writeTimeout)
        {
            Load();
        }

        //Sending methods
        public void SendCommand(List<string> codeList)
        {
            // A send that is still running is aborted first, so only one thread at a time uses the
            // port, the wait handle and the timer, and AbortSend reaches it.
            if (_cycle != null && _cycle.IsAlive && _cycle != Thread.CurrentThread)
            {
                AbortSend();
                _cycle.Join();
            }
            _cycle = new Thread(SendListOfStringToCom);
            _cycle.Start(codeList);
        }

        public void SendCommand(string codeInString) 
        {
            // With '>' as separator, "A>B>>" splits into "A" and "B" with the empty piece dropped,
            // and the loop turns them back into "A>" and "B>".
            var commands = new List<string>(codeInString.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries));
            for (int i = 0; i < commands.Count; i++)
            {
                commands[i] = commands[i] + Separator;
            }
            SendCommand(commands);
        }

        public void SendCommand(string[] codeArray)
        {
            SendCommand(new List<string>(codeArray));
        }

        /// <summary>
        /// Thread.Abort throws into the target thread. Abort also raises ThreadAbortException when
        /// the target is the calling thread, which is how the sender thread ends itself on a write
        /// error.
        /// </summary>
        public void AbortSend()
        {
            // When no send has ever started, _cycle is null and the catch logs that nothing is
            // being sent.
            try
            {
                _timeoutTimer.Enabled = false;
                _cycle.Abort();
                LogMessage = "Прерывание передачи...";
            }
            catch (Exception)
            {
                LogMessage = "Передача не ведется.";
            }
        }

        /// <summary>
        /// Each of the three constructors calls this to set defaults and attach the two handlers;
        /// DataReceived is attached to the SerialPort instance held at that moment.
        /// </summary>
        private void Load()
        {
            Separator = '>';
            ResetCommand = "FN>";
            RepeatOnError = true;
            Timeout = 1000;
            AbortByTimeout = true;
            // A one-shot timer fires at most once per arming, so each written character gets its
            // own deadline.
            _timeoutTimer.AutoReset = false;
            SerialPort.DataReceived += SerialPortDataReceived;
            _timeoutTimer.Elapsed += AbortSendByTimeOut;
        }

        private void SendCharToCom(char ch)
        {
            var chars = new[] { ch };
            try
            {
                SerialPort.Write(chars, 0, chars.Length);
            }
            catch (Exception e)
            {
                LogMessage = "Ошибка: " + e.Message;
                AbortSend();
            }
        }

        private void SendCharToCom(char ch, bool timeout)
        {
            // Started before the write, so a reply that comes at once still stops it.
            if (timeout) _timeoutTimer.Enabled = true;
            SendCharToCom(ch);
        }

        private void SendListOfStringToCom(object codeList)
        {
            // A null list makes the sender thread abort itself here, before any command is sent.
            if (codeList == null)
            {
                codeList = "";
                AbortSend();
            }
            int i = 0;
            // Empty command strings have nothing to send and are left out.
            var commands = ((List<string>)codeList).FindAll(code => !string.IsNullOrEmpty(code));
            var count = commands.Count;
            ErrorClear();
            TerminalMessage = "\n  -----------\n";
            // Cleared before the first write, so a Set left over from an earlier send cannot
            // release the first wait early.
            _comDataReceived.Reset();
            foreach (var code in commands)
            {
                var chars = code.ToCharArray();
                // The first character goes out without waiting; each later one waits for the reply
                // to the previous character, and the wait after the loop covers the last one, so a
                // command of n characters needs n replies.
                SendCharToCom(chars[0], AbortByTimeout);
                for (int j = 1; j < chars.Length; j++)
                {
                    // No time limit here; only the timer aborting this thread ends a wait that
                    // never gets a reply.
                    _comDataReceived.WaitOne();
                    _comDataReceived.Reset();
                    SendCharToCom(chars[j], AbortByTimeout);
                }
                _comDataReceived.WaitOne();
                _comDataReceived.Reset();
                // An error is checked after each command, the last one too. The reset command is
                // sent by a recursive call on the same thread; an error on the reset command itself
                // sends no further reset.
                if (Error && code != ResetCommand)
                {
                    SendListOfStringToCom(new List<string> {ResetCommand});
                    // The inner call has already reported 100 percent for its single reset command
                    // before this event; the remaining commands are skipped.
                    if (CommandFailed != null) CommandFailed(this, new EventArgs());
                    break;
                }
                i++;
                SentPercentage = i * 100 / count;
            }
        }

        /// <summary>
        /// Runs on the port's receive thread: each chunk is appended, shown and checked before the
        /// waiting sender is released, so the sender always sees Error already updated for that
        /// reply.
        /// </summary>
        private void SerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            _readExisting = SerialPort.ReadExisting();
            _readAllExisting += _readExisting;
            TerminalMessage = _readExisting;
            Error = ErrorChecking(_readExisting);
            _comDataReceived.Set();
            // The reply disarms the deadline set for the character just written.
            if (AbortByTimeout) _timeoutTimer.Enabled = false;
        }
        
        /// <summary>
        /// Any chunk containing 'e' counts as an error, except "end", the controller's completion
        /// message. The checks are ordered, so "e6" takes priority over the others, and a chunk
        /// split across two reads may not match.
        /// </summary>
        private bool ErrorChecking(string readExisting)
        {
            if(readExisting.Contains("e"))
            {
				if (readExisting.Contains("e6")) {LogMessage = "Ошибка интерпретации команды.";}
                else
				if (readExisting.Contains("end")) { LogMessage = "Программа контроллера успешно завершена."; return false;}
                else
				if (readExisting.Contains("e3")) {LogMessage = "Ошибка кода исполнительной программы, проверьте корректность командного файла.";}
                else
				if (readExisting.Contains("e5")) {LogMessage = "Ошибка чтения данных из COM-порта. Проверьте кабель.";}
                else
				if (readExisting.Contains("e9")) { LogMessage = "Ошибка интерпретации команды.";}
                // A chunk with 'e' that matches none of the listed codes still counts as an error,
                // but sets no new log message.
                return true;
            }
			return false;
        }

        private void ErrorClear()
        {
            _error = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread when a character gets no reply within Timeout; after
        /// AbortSend logs its own message, this one replaces it with the timeout message.
        /// </summary>
        private void AbortSendByTimeOut(object source, System.Timers.ElapsedEventArgs e)
        {
            AbortSend();
            LogMessage = "Контроллер не отвечает. Отмена передачи.";
        }
    }
}
