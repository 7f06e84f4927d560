/*
 * Exercises CanonCameraController and PhotoSaver. ConnectCanon puts the wanted number of cameras
 * in the process environment, builds a controller and waits for it to report a connection. Each
 * test then checks one thing: a snapshot, the exceptions for zero or two cameras, the SDK staying
 * usable for a second controller, or a JPEG saved to disk. Every controller is disposed in a
 * finally block, so the next test starts without one.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Jaldalix.CameraControllers;
using Jaldalix.CameraControllers.Exceptions;
using Jaldalix.CanonCameraSDK;
using Xunit;

namespace Jaldalix.Tests
{
    public class CameraControllersTests
    {
        /// <summary>
        /// Only a nonzero count waits, for up to 15 seconds, for a ConnectionStatusChanged that
        /// leaves IsConnected true. With 0 the controller is returned at once, still unconnected.
        /// </summary>
        internal static CanonCameraController ConnectCanon(int cameras)
        {
            Environment.SetEnvironmentVariable(CameraAPI.CamerasVariable, cameras.ToString());
            var connected = new ManualResetEvent(false);
            var controller = new CanonCameraController();
            controller.ConnectionStatusChanged += (s, e) => { if (controller.IsConnected) connected.Set(); };
            if (cameras > 0)
                Assert.True(connected.WaitOne(TimeSpan.FromSeconds(15)), "the polling did not find the camera");
            return controller;
        }

        [Fact]
        public void CanonCameraIsFoundByPollingAndHandsBackEachPicture()
        {
            var controller = ConnectCanon(1);
            try
            {
                Assert.True(controller.IsConnected);
                Assert.Equal("Canon EOS #1", controller.ModelName);
                byte[] picture = null;
                // The handler keeps the bytes of the last PhotoLoaded. The assertion right after
                // MakeSnapshot expects the event to have fired before that call returned.
                controller.PhotoLoaded += (s, e) => picture = e.BytesOfFile;

                controller.MakeSnapshot();

                Assert.NotNull(picture);
                using (var image = Image.FromStream(new MemoryStream(picture)))
                    Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
            }
            finally
            {
                controller.Dispose();
            }
        }

        [Fact]
        public void CanonSnapshotWithoutCameraThrowsCameraNotFound()
        {
            var controller = ConnectCanon(0);
            try
            {
                Assert.False(controller.IsConnected);
                Assert.Throws<CameraNotFoundException>(() => controller.MakeSnapshot());
            }
            finally
            {
                controller.Dispose();
            }
        }

        [Fact]
        public void CanonSnapshotWithTwoCamerasThrowsMoreThanOneCameraConnected()
        {
            // Two cameras still get through ConnectCanon's wait, so the controller reports a
            // connection and only the snapshot refuses.
            var controller = ConnectCanon(2);
            try
            {
                Assert.Throws<MoreThanOneCameraConnectedException>(() => controller.MakeSnapshot());
            }
            finally
            {
                controller.Dispose();
            }
        }

        [Fact]
        public void ACanonControllerDisposedEarlierLeavesTheSdkToTheOneInUse()
        {
            ConnectCanon(1).Dispose();
            var controller = ConnectCanon(1);
            try
            {
                // The first controller was disposed and left to the collector. Forcing collection
                // and finalizers must not take the SDK away from the second controller, so
                // GetCameras still sees its camera.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                Assert.NotEmpty(CameraAPI.Instance.GetCameras());
            }
            finally
            {
                controller.Dispose();
            }
        }

        [Fact]
        public void PhotoSaverWritesAJpegThatReadsBack()
        {
            byte[] jpeg;
            using (var bitmap = new Bitmap(32, 24))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                jpeg = stream.ToArray();
            }
            // A fresh GUID keeps the name from meeting any earlier file.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            try
            {
                PhotoSaver.SaveJpgImageToFile(file, jpeg);

                // Image.FromFile holds the file open, so the using block releases it before the
                // finally deletes it.
                using (var image = Image.FromFile(file))
                {
                    Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                    Assert.Equal(32, image.Width);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
