// Stand-in for the Jaldalix.OxLogger library (not published): only the members that the program
// calls. Lines go to System.Diagnostics.Trace and, while LogToEventEnabled, to MessageAdded.
using System;
using System.Diagnostics;

namespace Jaldalix.OxLogger
{
    public static class Log
    {
        public enum MessageType
        {
            Debug,
            Info,
            Warning,
            Error
        }

        public delegate void MessageAddedHandler(string message, MessageType type);

        public static event MessageAddedHandler MessageAdded;

        public static bool LogToEventEnabled { get; set; }
        public static bool DateMarked { get; set; }
        public static bool TypeMarked { get; set; }
        public static bool ClassNameMarked { get; set; }

        /// <summary>
        /// The switches add the date, the type and the sender's class name before the message, in
        /// that order. For example: "2026-12-14 10:00:00 [Info] ProjectManager: Project changed".
        /// </summary>
        public static void Write(string message, object sender = null, MessageType type = MessageType.Info)
        {
            var line = message;
            if (ClassNameMarked && sender != null)
                line = sender.GetType().Name + ": " + line;
            if (TypeMarked)
                line = "[" + type + "] " + line;
            if (DateMarked)
                line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + line;

            Trace.WriteLine(line);

            var handler = MessageAdded;
            if (LogToEventEnabled && handler != null)
                handler(line, type);
        }
    }
}
