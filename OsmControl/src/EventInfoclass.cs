/*
 * Event argument types and matching delegate signatures that each carry one text or integer value
 * to subscribers; the serial port classes use them for their log, terminal and percentage
 * notifications.
 */
using System;

namespace OsmControl
{
    public delegate void StringChangedHandler(object sender, StringChangedEvent args);
    public class StringChangedEvent : EventArgs
    {
        public string InfoString { get; set; }
        public  StringChangedEvent(string infoString)
        {
            InfoString = infoString;
        }
    }

    public delegate void IntChangedHandler(object sender, IntChangedEvent args);
    public class IntChangedEvent : EventArgs
    {
        public int InfoInt { get; set; }
        public IntChangedEvent(int infoInt)
        {
            InfoInt = infoInt;
        }
    }
}
