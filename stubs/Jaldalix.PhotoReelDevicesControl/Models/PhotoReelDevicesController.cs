// Stand-in for the controller of the PhotoReel device library: it drives the simulated turntable
// and crane built by an IPhotoReelDeviceBuilder and fires the camera in the capture program.
using System;
using System.Threading;
using Jaldalix.CameraControllers;
using Jaldalix.OxLogger;
using Jaldalix.PhotoReelDevicesControl.Factories;
using Jaldalix.PhotoReelDevicesControl.PhotoReelDevices;

namespace Jaldalix.PhotoReelDevicesControl.Models
{
    /// <summary>
    /// One worker thread at a time runs a search, a move or the program; a move or program asked
    /// for while it runs is ignored. Every event is raised on that worker thread. A worker is
    /// free again just before its last event (CommandIsDone, ProgramIsCompleted or the found
    /// state), so a handler of that event can start the next one, which then waits until the
    /// handler returns.
    /// </summary>
    public class PhotoReelDevicesController : IPhotoReelDevicesController
    {
        public enum ConnectionStates
        {
            NoDevice,
            SearchingCompatibleDevice,
            HasTurnTable,
            HasCrane,
            HasTurnTableAndCrane,
            WrongConfiguration
        }

        #region Fields

        private const int SearchMilliseconds = 300;

        private readonly IPhotoReelDeviceBuilder _builder;
        private readonly object _sync = new object();
        private readonly ManualResetEvent _unpaused = new ManualResetEvent(true);
        private CancellationTokenSource _stop;
        private Thread _worker;
        private bool _busy;
        private volatile ICameraController _camera = new NullCameraController();
        private volatile TurnTable _turnTable;
        private volatile Crane _crane;
        private volatile ConnectionStates _connectionStatus = ConnectionStates.NoDevice;
        private volatile bool _programIsRunning;
        private volatile bool _programIsPaused;
        private volatile uint _currentFrame;
        private volatile uint _runTotalFrames;

        #endregion

        #region Events

        public event EventHandler ConnectionStateChanged;
        public event EventHandler CommandIsRun;
        public event EventHandler CommandIsDone;
        public event EventHandler ProgramIsRun;
        public event EventHandler ProgramIsCompleted;
        public event EventHandler CurrentFrameChanged;

        #endregion

        #region Properties

        public ConnectionStates ConnectionStatus { get { return _connectionStatus; } }
        public bool TurnTableIsConnected { get { return _turnTable != null; } }
        public bool CraneIsConnected { get { return _crane != null; } }

        /// <summary>
        /// "N/A" for a device that is not attached; speeds are then 0.
        /// </summary>
        public string TurnTableModelName { get { var t = _turnTable; return t != null ? t.ModelName : "N/A"; } }
        public string TurnTableId { get { var t = _turnTable; return t != null ? t.Id : "N/A"; } }
        public string CraneModelName { get { var c = _crane; return c != null ? c.ModelName : "N/A"; } }
        public string CraneId { get { var c = _crane; return c != null ? c.Id : "N/A"; } }
        public double TurnTableMaxSpeed { get { var t = _turnTable; return t != null ? t.MaxSpeed : 0; } }
        public double TurnTableDefaultSpeed { get { var t = _turnTable; return t != null ? t.DefaultSpeed : 0; } }

        /// <summary>
        /// Kept as set; a run uses the values from its start. TotalFrames counts only the frames
        /// of the attached devices, and during a run that run's own total.
        /// </summary>
        public uint NumberOfHorizontalFrames { get; set; }
        public uint NumberOfVerticalFrames { get; set; }
        public uint CurrentFrame { get { return _currentFrame; } }
        public uint TotalFrames { get { return _programIsRunning ? _runTotalFrames : Rows * Columns; } }
        private uint Rows { get { return _crane != null ? NumberOfVerticalFrames : 1; } }
        private uint Columns { get { return _turnTable != null ? NumberOfHorizontalFrames : 1; } }
        public int PauseBeforeSnapshot { get; set; }
        public int PauseAfterSnapshot { get; set; }
        public bool ProgramIsPaused { get { return _programIsPaused; } }

        #endregion

        #region Constructors

        public PhotoReelDevicesController(IPhotoReelDeviceBuilder builder)
        {
            _builder = builder;
            NumberOfHorizontalFrames = 1;
            NumberOfVerticalFrames = 1;
        }

        #endregion

        #region IPhotoReelDevicesController implementation

        /// <summary>
        /// Returns at once. A running program, move or search is stopped, and the worker waits
        /// for its end (its last event comes first), then searches (~300 ms) and builds the
        /// devices again.
        /// </summary>
        public void Connect()
        {
            Log.Write("Connect", this);
            StartWorker(Search, true);
        }

        /// <summary>
        /// Used from the next snapshot on; null stands for no camera.
        /// </summary>
        public void SetCameraController(ICameraController camera)
        {
            _camera = camera ?? new NullCameraController();
            Log.Write("Camera set: " + _camera.ModelName, this);
        }

        /// <summary>
        /// Applies at once, also during a move or program; kept within (0, max].
        /// </summary>
        public void SetTurnTableSpeed(double speed)
        {
            var turnTable = _turnTable;
            if (turnTable != null)
                turnTable.Speed = speed;
        }

        /// <summary>
        /// Restores the default turntable speed at once, and moves the crane down to level 0 as a
        /// move (ignored while another move or the program runs).
        /// </summary>
        public void ResetDeviceSettingsToDefault()
        {
            var turnTable = _turnTable;
            if (turnTable != null)
                turnTable.Speed = turnTable.DefaultSpeed;
            CraneMove(-1, int.MaxValue);
        }

        public void TurnTableMoveForward() { TurnTableMove(double.PositiveInfinity); }
        public void TurnTableMoveRewind() { TurnTableMove(double.NegativeInfinity); }
        public void TurnTableMoveToNextFrame() { TurnTableMove(FrameAngle(NumberOfHorizontalFrames)); }
        public void TurnTableMoveToPrevFrame() { TurnTableMove(-FrameAngle(NumberOfHorizontalFrames)); }
        public void CraneMoveUp() { CraneMove(1, int.MaxValue); }
        public void CraneMoveDown() { CraneMove(-1, int.MaxValue); }
        public void CraneMoveToNextFrame() { CraneMove(1, 1); }
        public void CraneMoveToPrevFrame() { CraneMove(-1, 1); }

        /// <summary>
        /// Ignored without any device or while a search, move or program runs.
        /// </summary>
        public void StartProgram()
        {
            if (_turnTable == null && _crane == null)
                return;
            StartWorker(RunProgram);
        }

        /// <summary>
        /// Ends a program (also a paused one) or a move early; the run's end event still follows.
        /// </summary>
        public void StopProgram()
        {
            Log.Write("Stop", this);
            lock (_sync)
            {
                if (_stop != null)
                    _stop.Cancel();
            }
        }

        /// <summary>
        /// Ignored outside a program run; the run holds before its next frame.
        /// </summary>
        public void PauseProgram()
        {
            if (!_programIsRunning)
                return;
            _programIsPaused = true;
            _unpaused.Reset();
            Log.Write("Program paused", this);
        }

        public void UnpauseProgram()
        {
            _programIsPaused = false;
            _unpaused.Set();
        }

        #endregion

        #region Private methods

        private static double FrameAngle(uint frames)
        {
            return 360.0 / Math.Max(1u, frames);
        }

        /// <summary>
        /// Refused (false) while busy, unless stopRunning: then the running work is stopped.
        /// The new worker first waits for the previous thread to end.
        /// </summary>
        private bool StartWorker(Action<CancellationToken> work, bool stopRunning = false)
        {
            lock (_sync)
            {
                if (_busy && !stopRunning)
                    return false;
                if (_stop != null)
                    _stop.Cancel();
                _stop = new CancellationTokenSource();
                var token = _stop.Token;
                var previous = _worker;
                _busy = true;
                _worker = new Thread(() =>
                {
                    if (previous != null)
                        previous.Join();
                    work(token);
                }) { IsBackground = true };
                _worker.Start();
                return true;
            }
        }

        /// <summary>
        /// Called by a worker before its last event; a worker that was replaced changes nothing.
        /// </summary>
        private void Release()
        {
            lock (_sync)
            {
                if (_worker == Thread.CurrentThread)
                    _busy = false;
            }
        }

        private void Search(CancellationToken token)
        {
            _turnTable = null;
            _crane = null;
            SetConnectionStatus(ConnectionStates.SearchingCompatibleDevice);
            Thread.Sleep(SearchMilliseconds);
            var status = ConnectionStates.WrongConfiguration;
            try
            {
                _turnTable = _builder.BuildTurnTable();
                _crane = _builder.BuildCrane();
                status = _turnTable != null
                    ? (_crane != null ? ConnectionStates.HasTurnTableAndCrane : ConnectionStates.HasTurnTable)
                    : (_crane != null ? ConnectionStates.HasCrane : ConnectionStates.NoDevice);
            }
            catch (NotSupportedException ex)
            {
                Log.Write(ex.Message, this, Log.MessageType.Warning);
                _turnTable = null;
                _crane = null;
            }
            Release();
            SetConnectionStatus(status);
        }

        private void SetConnectionStatus(ConnectionStates status)
        {
            _connectionStatus = status;
            Log.Write("Connection status: " + status, this);
            Raise(ConnectionStateChanged);
        }

        private void TurnTableMove(double degrees)
        {
            var turnTable = _turnTable;
            if (turnTable != null)
                StartMove("Turntable move " + degrees, token => turnTable.Turn(degrees, token));
        }

        /// <summary>
        /// Moves up to the given number of levels, stopping early at the crane's end or on stop.
        /// </summary>
        private void CraneMove(int direction, int levels)
        {
            var crane = _crane;
            if (crane != null)
                StartMove("Crane move " + direction * (long) levels, token =>
                {
                    for (var i = 0; i < levels && !token.IsCancellationRequested && crane.Step(direction); i++)
                    {
                    }
                });
        }

        private void StartMove(string description, Action<CancellationToken> move)
        {
            var started = StartWorker(token =>
            {
                Log.Write(description, this);
                Raise(CommandIsRun);
                move(token);
                Release();
                Raise(CommandIsDone);
            });
            if (!started)
                Log.Write(description + " refused: busy", this, Log.MessageType.Warning);
        }

        private void RunProgram(CancellationToken token)
        {
            var turnTable = _turnTable;
            var crane = _crane;
            var rows = Rows;
            var columns = Columns;
            _currentFrame = 0;
            _runTotalFrames = rows * columns;
            _programIsRunning = true;
            UnpauseProgram();
            Log.Write("Program started: " + columns + " x " + rows + " frames", this);
            Raise(ProgramIsRun);

            for (uint row = 0; row < rows && !token.IsCancellationRequested; row++)
            {
                for (uint column = 0; column < columns && WaitWhilePaused(token); column++)
                {
                    if (!Wait(PauseBeforeSnapshot, token))
                        break;
                    MakeSnapshot();
                    Wait(PauseAfterSnapshot, token);
                    _currentFrame++;
                    Raise(CurrentFrameChanged);
                    if (turnTable != null)
                        turnTable.Turn(FrameAngle(columns), token);
                }
                if (crane != null && row + 1 < rows && !token.IsCancellationRequested)
                    crane.Step(1);
            }

            _programIsRunning = false;
            UnpauseProgram();
            Log.Write("Program completed: " + _currentFrame + " frames", this);
            Release();
            Raise(ProgramIsCompleted);
        }

        /// <summary>
        /// A camera error is logged and the run goes on, so it cannot end the worker thread.
        /// </summary>
        private void MakeSnapshot()
        {
            try
            {
                _camera.MakeSnapshot();
            }
            catch (Exception ex)
            {
                Log.Write("Snapshot failed: " + ex.Message, this, Log.MessageType.Error);
            }
        }

        /// <summary>
        /// Returns false when the run is stopped.
        /// </summary>
        private static bool Wait(int milliseconds, CancellationToken token)
        {
            if (milliseconds > 0)
                token.WaitHandle.WaitOne(milliseconds);
            return !token.IsCancellationRequested;
        }

        private bool WaitWhilePaused(CancellationToken token)
        {
            WaitHandle.WaitAny(new[] { _unpaused, token.WaitHandle });
            return !token.IsCancellationRequested;
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion
    }
}
