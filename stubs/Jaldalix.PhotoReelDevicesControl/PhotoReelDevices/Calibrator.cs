// Stand-in for the turntable calibrator of the PhotoReel device library: it works on a simulated
// turntable. The user ends the calibration turn when the table has made one full turn; the time
// taken against the nominal time (360 / speed) is the turn calibration that is saved.
using System;
using System.Diagnostics;
using System.Threading;
using Jaldalix.OxLogger;
using Jaldalix.PhotoReelDevicesControl.Factories;

namespace Jaldalix.PhotoReelDevicesControl.PhotoReelDevices
{
    public class Calibrator : ICalibrator
    {
        #region Fields

        private const double BacklashDegrees = 5;

        private readonly IPhotoReelDeviceBuilder _builder;
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private TurnTable _turnTable;
        private Thread _worker;
        private CancellationTokenSource _stop;
        private double _turnCalibration;

        #endregion

        #region Properties

        public bool IsReady
        {
            get { return _turnTable != null; }
        }

        public double MaxSpeed
        {
            get { return IsReady ? _turnTable.MaxSpeed : 0; }
        }

        public double DefaultSpeed
        {
            get { return IsReady ? _turnTable.DefaultSpeed : 0; }
        }

        #endregion

        #region Constructors

        public Calibrator(IPhotoReelDeviceBuilder builder)
        {
            _builder = builder;
        }

        #endregion

        #region ICalibrator implementation

        public void Initialize()
        {
            BuildTurnTable();
        }

        public void Reconnect()
        {
            StopWorker();
            _stopwatch.Reset();
            BuildTurnTable();
        }

        /// <summary>
        /// Ignored when not ready; the turntable keeps the speed within (0, MaxSpeed].
        /// </summary>
        public void SetSpeed(double speed)
        {
            if (IsReady)
                _turnTable.Speed = speed;
        }

        /// <summary>
        /// Ignored when not ready or while a turn or backlash move runs.
        /// </summary>
        public void BeginCalibration()
        {
            var turnTable = _turnTable;
            if (turnTable == null || !StartWorker(token => turnTable.Turn(double.PositiveInfinity, token)))
                return;
            _stopwatch.Restart();
            Log.Write("Calibration turn started at " + turnTable.Speed + " deg/s", this);
        }

        /// <summary>
        /// Ignored unless BeginCalibration started a turn. Waits for the turn to stop.
        /// </summary>
        public void EndCalibration()
        {
            if (!_stopwatch.IsRunning)
                return;
            StopWorker();
            _stopwatch.Stop();
            _turnCalibration = _stopwatch.Elapsed.TotalSeconds * _turnTable.Speed / 360;
            Log.Write("Calibration turn ended: TurnCalibration " + _turnCalibration, this);
        }

        public void RemoveBacklash()
        {
            var turnTable = _turnTable;
            if (turnTable != null)
                StartWorker(token =>
                {
                    turnTable.Turn(-BacklashDegrees, token);
                    turnTable.Turn(BacklashDegrees, token);
                });
        }

        /// <summary>
        /// Does nothing (but log a warning) before a calibration turn has ended.
        /// </summary>
        public void SaveCalibrationSettings()
        {
            if (_turnCalibration <= 0)
            {
                Log.Write("No calibration to save", this, Log.MessageType.Warning);
                return;
            }
            TurnTable.SaveCalibration(_turnCalibration);
            Log.Write("Calibration saved: TurnCalibration " + _turnCalibration, this);
        }

        #endregion

        #region Private methods

        private void BuildTurnTable()
        {
            try
            {
                _turnTable = _builder.BuildTurnTable();
            }
            catch (NotSupportedException ex)
            {
                _turnTable = null;
                Log.Write(ex.Message, this, Log.MessageType.Warning);
            }
            Log.Write(IsReady ? "Turntable connected" : "No turntable", this);
        }

        private bool StartWorker(Action<CancellationToken> work)
        {
            if (_worker != null && _worker.IsAlive)
                return false;
            _stop = new CancellationTokenSource();
            var token = _stop.Token;
            _worker = new Thread(() => work(token)) { IsBackground = true };
            _worker.Start();
            return true;
        }

        private void StopWorker()
        {
            if (_worker == null)
                return;
            _stop.Cancel();
            _worker.Join();
            _worker = null;
        }

        #endregion
    }
}
