/*
 * Event data holding the raw bytes of a loaded photo. The constructor stores the given array
 * reference itself, not a copy, and the public setter lets any handler replace it.
 */
using System;



namespace Jaldalix.CameraControllers.Events
{
    public class PhotoLoadedEventArgs : EventArgs
    {
        #region Properties

        public byte[] BytesOfFile { get; set; }

        #endregion

        #region Constructors

        public PhotoLoadedEventArgs(byte[] bytesOfFile)
        {
            BytesOfFile = bytesOfFile;
        }

        #endregion
    }
}
