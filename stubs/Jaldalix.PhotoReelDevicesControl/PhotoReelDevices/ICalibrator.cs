// Stand-in for the turntable calibrator interface of the PhotoReel device library.
namespace Jaldalix.PhotoReelDevicesControl.PhotoReelDevices
{
    public interface ICalibrator
    {
        /// <summary>
        /// Builds the turntable; must be called before the other members.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Stops a running calibration and builds the turntable again.
        /// </summary>
        void Reconnect();

        /// <summary>
        /// True while a turntable is attached.
        /// </summary>
        bool IsReady { get; }

        /// <summary>
        /// In degrees per second; 0 when not ready.
        /// </summary>
        double MaxSpeed { get; }
        double DefaultSpeed { get; }

        void SetSpeed(double speed);

        /// <summary>
        /// Starts turning continuously at the set speed, on a worker thread.
        /// </summary>
        void BeginCalibration();

        /// <summary>
        /// Stops the turn; the time since BeginCalibration counts as one full turn.
        /// </summary>
        void EndCalibration();

        /// <summary>
        /// A short move back and then forward, on a worker thread.
        /// </summary>
        void RemoveBacklash();

        /// <summary>
        /// Writes the last measured calibration for the turntables built from now on.
        /// </summary>
        void SaveCalibrationSettings();
    }
}
