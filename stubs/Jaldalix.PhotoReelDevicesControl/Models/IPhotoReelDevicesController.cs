// Stand-in for the controller interface of the PhotoReel device library (turntable, crane and the
// capture program that drives them with a camera).
using System;
using Jaldalix.CameraControllers;

namespace Jaldalix.PhotoReelDevicesControl.Models
{
    /// <summary>
    /// Connecting, moves and the program run on worker threads, and every event is raised on the
    /// worker thread.
    /// </summary>
    public interface IPhotoReelDevicesController
    {
        /// <summary>
        /// Handlers should read ConnectionStatus to learn the new state.
        /// </summary>
        event EventHandler ConnectionStateChanged;

        /// <summary>
        /// A single or continuous move has started / ended.
        /// </summary>
        event EventHandler CommandIsRun;
        event EventHandler CommandIsDone;

        /// <summary>
        /// A program run has started / ended (also when stopped early).
        /// </summary>
        event EventHandler ProgramIsRun;
        event EventHandler ProgramIsCompleted;

        /// <summary>
        /// Raised after each snapshot of a program run.
        /// </summary>
        event EventHandler CurrentFrameChanged;

        PhotoReelDevicesController.ConnectionStates ConnectionStatus { get; }
        bool TurnTableIsConnected { get; }
        bool CraneIsConnected { get; }
        string TurnTableModelName { get; }
        string TurnTableId { get; }
        string CraneModelName { get; }
        string CraneId { get; }

        /// <summary>
        /// In degrees per second; 0 without a turntable.
        /// </summary>
        double TurnTableMaxSpeed { get; }
        double TurnTableDefaultSpeed { get; }

        uint NumberOfHorizontalFrames { get; set; }
        uint NumberOfVerticalFrames { get; set; }

        /// <summary>
        /// Snapshots taken in the current or last program run.
        /// </summary>
        uint CurrentFrame { get; }
        uint TotalFrames { get; }

        /// <summary>
        /// In milliseconds.
        /// </summary>
        int PauseBeforeSnapshot { get; set; }
        int PauseAfterSnapshot { get; set; }
        bool ProgramIsPaused { get; }

        void Connect();
        void SetCameraController(ICameraController camera);
        void SetTurnTableSpeed(double speed);
        void ResetDeviceSettingsToDefault();
        void TurnTableMoveForward();
        void TurnTableMoveRewind();
        void TurnTableMoveToNextFrame();
        void TurnTableMoveToPrevFrame();
        void CraneMoveUp();
        void CraneMoveDown();
        void CraneMoveToNextFrame();
        void CraneMoveToPrevFrame();
        void StartProgram();
        void StopProgram();
        void PauseProgram();
        void UnpauseProgram();
    }
}
