// Stand-in for the turntable of the PhotoReel device library: a simulated device whose moves take
// simulated time. It reads the saved turn calibration when it is built.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Jaldalix.PhotoReelDevicesControl.PhotoReelDevices
{
    public class TurnTable
    {
        #region Fields

        private const int StepMilliseconds = 50;

        private static readonly string CalibrationFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Jaldalix", "TurnTable.calibration");

        private double _speed;
        private double _angle;

        #endregion

        #region Properties

        public string ModelName { get { return "PhotoReel TurnTable"; } }
        public string Id { get { return "PRT-0001"; } }

        /// <summary>
        /// Speeds are in degrees per second.
        /// </summary>
        public double MaxSpeed { get { return 360; } }
        public double DefaultSpeed { get { return 90; } }

        /// <summary>
        /// Kept within (0, MaxSpeed]: a higher value is cut to MaxSpeed, zero or less is ignored.
        /// </summary>
        public double Speed
        {
            get { return _speed; }
            set
            {
                if (value > 0)
                    _speed = Math.Min(value, MaxSpeed);
            }
        }

        /// <summary>
        /// The current position in degrees, from 0 up to 360.
        /// </summary>
        public double Angle { get { return _angle; } }

        /// <summary>
        /// The time one turn really takes divided by its nominal time (360 / Speed); 1 when no
        /// calibration was saved. Every move takes its nominal time multiplied by this value.
        /// </summary>
        public double TurnCalibration { get; private set; }

        #endregion

        #region Constructors

        public TurnTable()
        {
            _speed = DefaultSpeed;
            TurnCalibration = LoadCalibration();
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Turns by the given degrees (negative turns back; an infinite value turns on until the
        /// token is cancelled) on the caller's thread, taking |degrees| / Speed * TurnCalibration
        /// seconds. The angle advances in 50 ms steps, so a cancellation stops it within one step
        /// and a speed change applies from the next step.
        /// </summary>
        internal void Turn(double degrees, CancellationToken token)
        {
            var direction = Math.Sign(degrees);
            var remaining = Math.Abs(degrees);
            while (remaining > 0 && !token.IsCancellationRequested)
            {
                var speed = _speed;
                var step = Math.Min(remaining, speed * StepMilliseconds / 1000);
                Thread.Sleep(TimeSpan.FromSeconds(step / speed * TurnCalibration));
                _angle = (_angle + direction * step + 360) % 360;
                remaining -= step;
            }
        }

        /// <summary>
        /// Writes the value for the turntables built from now on, creating the folder.
        /// </summary>
        internal static void SaveCalibration(double turnCalibration)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CalibrationFilePath));
            File.WriteAllText(CalibrationFilePath, turnCalibration.ToString("R", CultureInfo.InvariantCulture));
        }

        #endregion

        #region Private methods

        private static double LoadCalibration()
        {
            double value;
            if (File.Exists(CalibrationFilePath) &&
                double.TryParse(File.ReadAllText(CalibrationFilePath).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value) &&
                value > 0)
                return value;
            return 1;
        }

        #endregion
    }
}
