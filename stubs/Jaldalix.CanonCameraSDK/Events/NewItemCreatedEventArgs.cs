// Stand-in for the Canon camera SDK wrapper: the new item that a camera reports after a shot.
using System;

namespace Jaldalix.CanonCameraSDK.Events
{
    public class Item
    {
        /// <summary>
        /// The picture's JPEG bytes.
        /// </summary>
        public byte[] Image { get; private set; }

        public Item(byte[] image)
        {
            Image = image;
        }
    }

    public class NewItemCreatedEventArgs : EventArgs
    {
        public Item Item { get; private set; }

        public NewItemCreatedEventArgs(Item item)
        {
            Item = item;
        }
    }
}
