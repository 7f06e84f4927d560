/*
 * Drives the capture view models end to end through a ViewModelLocator. The devices to find are
 * named in an environment variable, and ConnectDevices runs the connect command and waits for the
 * status it causes. Each test then checks which commands the connection enables, runs a frame
 * program, stops one early, switches the camera type or finishes a turntable calibration. Files
 * the tests create are deleted in finally blocks.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Jaldalix._3DMaker.Locators;
using Jaldalix._3DMaker.Models.CameraControllers;
using Jaldalix._3DMaker.Properties;
using Jaldalix._3DMaker.ViewModels;
using Jaldalix.CanonCameraSDK;
using Jaldalix.PhotoReelDevicesControl.Factories;
using Xunit;

namespace Jaldalix.Tests
{
    public class CaptureTests
    {
        /// <summary>
        /// The status message comes first in the view model's handler and CanRefresh last, so
        /// both are waited for.
        /// </summary>
        private static PhotoCaptureViewModel ConnectDevices(ViewModelLocator locator, string devices, bool found = true)
        {
            // The value is a comma-separated list such as "turntable,crane"; the tests pass "none"
            // when no device is to be found.
            Environment.SetEnvironmentVariable(PhotoReelDeviceBuilder.DevicesVariable, devices);
            var main = locator.MainViewModel;
            var capture = locator.PhotoCaptureViewModel;
            // With found false, the wait expects the not-found message and CanRefresh false.
            var message = found ? Resources.DevicesFoundMessage : Resources.DeviceNotFoundMessage;
            capture.ConnectCommand.Execute(null);
            Wait.Until(() => main.CommonStatusMessage == message && capture.CanRefresh == found, message);
            return capture;
        }

        /// <summary>
        /// Asks for 4 horizontal and 2 vertical frames, with no pauses and the fastest turn, and
        /// waits for the end of the program.
        /// </summary>
        private static void RunFourByTwoFrames(MainViewModel main, PhotoCaptureViewModel capture)
        {
            capture.PauseBeforeSnapshot = 0;
            capture.PauseAfterSnapshot = 0;
            capture.TurnTableSetSpeedCommand.Execute(360.0);
            capture.NumberOfHorizontalFrames = 4;
            capture.NumberOfVerticalFrames = 2;

            // The done status marks the end of the program, so the frame counters are read only
            // after it.
            capture.ProgramStartCommand.Execute(null);
            Wait.Until(() => main.CommonStatusMessage == Resources.ProgramIsDoneMessage, "the end of the program");
        }

        [Theory]
        [InlineData("turntable,crane", true, true)]
        [InlineData("turntable", true, false)]
        [InlineData("none", false, false)]
        public void ConnectShowsWhatIsFoundAndEnablesWhatItCanMove(string devices, bool turnTable, bool crane)
        {
            var locator = new ViewModelLocator();
            var found = turnTable || crane;
            // Frames are set before connecting so the asserts can show what the connection
            // changes. For "turntable" the vertical count drops from 3 to 1 while the horizontal
            // 36 stays; with a crane, or with nothing found, both stay.
            locator.PhotoCaptureViewModel.NumberOfHorizontalFrames = 36;
            locator.PhotoCaptureViewModel.NumberOfVerticalFrames = 3;

            var capture = ConnectDevices(locator, devices, found);

            Assert.Equal(turnTable, capture.CanTurnTableManualMoving);
            Assert.Equal(turnTable, capture.CanChangeTurnTableSpeed);
            Assert.Equal(crane, capture.CanCraneManualMoving);
            // Start and stop both open once something is found, refresh replaces connect, and
            // pause stays closed because no program runs yet.
            Assert.Equal(found, capture.CanProgramStart);
            Assert.Equal(found, capture.CanProgramStop);
            Assert.Equal(found, capture.CanRefresh);
            Assert.Equal(!found, capture.CanConnect);
            Assert.False(capture.CanProgramPause);
            // Without a crane there is one row only; the turntable keeps its frames.
            Assert.Equal(36u, capture.NumberOfHorizontalFrames);
            Assert.Equal(turnTable && !crane ? 1u : 3u, capture.NumberOfVerticalFrames);
        }

        [Fact]
        public void ProgramPhotographsEveryFrameWithTheCanonCameraAndSavesEachPicture()
        {
            // One camera is made available, as ConnectCanon does, before any view model is built.
            Environment.SetEnvironmentVariable(CameraAPI.CamerasVariable, "1");
            var locator = new ViewModelLocator();
            var main = locator.MainViewModel;
            var capture = ConnectDevices(locator, "turntable,crane");
            var camera = locator.CameraManagerViewModel;
            // Collects the file names sent on NewPhotoFileToken; the test expects one per saved
            // picture.
            var photoFiles = new MessageProbe().Hear<string>("NewPhotoFileToken");
            try
            {
                camera.SelectedCameraType = CameraType.CanonEOS;
                camera.PhotosAutoSaveEnabled = true;
                Wait.Until(() => camera.IsConnected, "the Canon camera");

                RunFourByTwoFrames(main, capture);

                // 4 horizontal × 2 vertical frames give 8 pictures, each a readable JPEG. The
                // counters end at 8 of 8 and 100 %, with start enabled again.
                Assert.Equal(8, photoFiles.Count);
                foreach (var file in photoFiles)
                    using (var image = Image.FromFile(file))
                        Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                Assert.Equal(8u, main.CurrentFrame);
                Assert.Equal(8u, main.TotalFrames);
                Assert.Equal(100, main.ProgressPercent);
                Assert.True(capture.CanProgramStart);
            }
            finally
            {
                // The main view model is notified of disposal before the saved pictures are
                // deleted.
                main.NotifyDisposing();
                foreach (var file in photoFiles)
                    File.Delete(file);
            }
        }

        [Fact]
        public void StopEndsARunningProgramEarly()
        {
            var locator = new ViewModelLocator();
            var main = locator.MainViewModel;
            var capture = ConnectDevices(locator, "turntable");
            // Short pauses and 60 frames on one row keep the program running long enough for the
            // stop to land in the middle.
            capture.PauseBeforeSnapshot = 0.05;
            capture.PauseAfterSnapshot = 0.05;
            capture.NumberOfHorizontalFrames = 60;

            capture.ProgramStartCommand.Execute(null);
            Wait.Until(() => main.CurrentFrame >= 2, "two frames");
            capture.ProgramStopCommand.Execute(null);
            Wait.Until(() => main.CommonStatusMessage == Resources.ProgramIsDoneMessage, "the end of the program");

            // At least the two frames waited for, and fewer than all 60, show the stop cut the
            // program short. Start and the frame settings are open again afterwards.
            Assert.InRange(capture.CurrentFrame, 2u, 59u);
            Assert.True(capture.CanProgramStart);
            Assert.True(capture.CanChangeFramesSettings);
        }

        [Fact]
        public void WithoutACraneTheProgramCountsOneRowAndEndsAtAHundredPercent()
        {
            var locator = new ViewModelLocator();
            var main = locator.MainViewModel;
            var capture = ConnectDevices(locator, "turntable");

            // Vertical frames are set to 2 after connecting, yet with no crane the run counts 4 ×
            // 1 = 4 frames and still reaches 100 %.
            RunFourByTwoFrames(main, capture);

            Assert.Equal(4u, main.CurrentFrame);
            Assert.Equal(4u, main.TotalFrames);
            Assert.Equal(100, main.ProgressPercent);
        }

        [Fact]
        public void ShutterCableCameraOffersNoAutoSave()
        {
            var camera = new ViewModelLocator().CameraManagerViewModel;

            // No connection is made here: choosing the camera type alone leaves auto-save off and
            // unavailable.
            camera.SelectedCameraType = CameraType.ShutterCable;

            Assert.False(camera.CanPhotosAutoSave);
            Assert.False(camera.PhotosAutoSaveEnabled);
            Assert.Equal("Shutter cable", camera.ModelName);
        }

        [Fact]
        public void FinishedCalibrationIsSavedAndTheDevicesReconnect()
        {
            var locator = new ViewModelLocator();
            var capture = ConnectDevices(locator, "turntable");
            var wizard = locator.CalibrationWizardViewModel;
            // This is the calibration file the wizard is expected to write. It is deleted
            // afterwards so no later test finds a calibration.
            var calibrationFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                               "Jaldalix", "TurnTable.calibration");
            try
            {
                Assert.True(wizard.CanCalibrate);
                Assert.False(wizard.CanFinishCalibration);
                wizard.StartCalibrationCommand.Execute(null);
                // The calibration runs for 300 ms between start and stop, and only after a stop
                // can it be finished.
                Thread.Sleep(300);
                wizard.StopCalibrationCommand.Execute(null);
                Assert.True(wizard.CanFinishCalibration);

                // The crane is attached now, so only a new connection can find it.
                Environment.SetEnvironmentVariable(PhotoReelDeviceBuilder.DevicesVariable, "turntable,crane");
                wizard.FinishCalibration();

                Assert.True(File.Exists(calibrationFile));
                // The file is checked right after finishing, while the reconnection is waited for.
                Wait.Until(() => capture.CanCraneManualMoving, "the reconnection");
            }
            finally
            {
                File.Delete(calibrationFile);
            }
        }
    }
}
