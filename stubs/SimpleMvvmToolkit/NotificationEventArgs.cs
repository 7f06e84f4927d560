// Stand-in for SimpleMvvmToolkit (not served): the arguments that view models send to each other
// and to their views.
using System;

namespace SimpleMvvmToolkit
{
    public class NotificationEventArgs : EventArgs
    {
        public string Message { get; protected set; }

        public NotificationEventArgs()
        {
        }

        public NotificationEventArgs(string message)
        {
            Message = message;
        }
    }

    public class NotificationEventArgs<TOutgoing> : NotificationEventArgs
    {
        public TOutgoing Data { get; protected set; }

        public NotificationEventArgs(string message, TOutgoing data) : base(message)
        {
            Data = data;
        }
    }

    /// <summary>
    /// Carries a callback through which the receiver answers the sender.
    /// </summary>
    public class NotificationEventArgs<TOutgoing, TIncoming> : NotificationEventArgs<TOutgoing>
    {
        public Action<TIncoming> Completed { get; protected set; }

        public NotificationEventArgs(string message, TOutgoing data, Action<TIncoming> completed)
            : base(message, data)
        {
            Completed = completed;
        }
    }
}
