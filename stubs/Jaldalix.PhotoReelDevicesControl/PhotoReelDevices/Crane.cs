// Stand-in for the crane of the PhotoReel device library: a simulated device that lifts the camera
// level by level, each level step taking 0.2 s of simulated time.
using System.Threading;

namespace Jaldalix.PhotoReelDevicesControl.PhotoReelDevices
{
    public class Crane
    {
        #region Fields

        private const int StepMilliseconds = 200;

        private volatile int _level;

        #endregion

        #region Properties

        public string ModelName { get { return "PhotoReel Crane"; } }
        public string Id { get { return "PRC-0001"; } }

        /// <summary>
        /// From 0 (the bottom) up to TopLevel.
        /// </summary>
        public int Level { get { return _level; } }
        public int TopLevel { get { return 100; } }

        #endregion

        #region Internal methods

        /// <summary>
        /// Moves one level up (direction 1) or down (-1) on the caller's thread. Returns false, at
        /// once and without moving, when that would leave 0..TopLevel.
        /// </summary>
        internal bool Step(int direction)
        {
            var level = _level + direction;
            if (level < 0 || level > TopLevel)
                return false;
            Thread.Sleep(StepMilliseconds);
            _level = level;
            return true;
        }

        #endregion
    }
}
