// Stand-in for SimpleMvvmToolkit (not served): the view models' base class with property change
// notification, notices to views and messages to the other view models.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace SimpleMvvmToolkit
{
    public abstract class ViewModelBase<TViewModel> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the name of the member that the expression reads, e.g.
        /// "ProgramTitle" for m => m.ProgramTitle.
        /// </summary>
        protected void NotifyPropertyChanged<TResult>(Expression<Func<TViewModel, TResult>> property)
        {
            var name = ((MemberExpression) property.Body).Member.Name;
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }

        protected void Notify(EventHandler<NotificationEventArgs> handler, NotificationEventArgs e)
        {
            if (handler != null) handler(this, e);
        }

        protected void Notify<TOutgoing>(EventHandler<NotificationEventArgs<TOutgoing>> handler, NotificationEventArgs<TOutgoing> e)
        {
            if (handler != null) handler(this, e);
        }

        #region Messages

        protected void SendMessage(string token, NotificationEventArgs e)
        {
            MessageBus.Send(token, this, e);
        }

        protected void SendMessage<TOutgoing>(string token, NotificationEventArgs<TOutgoing> e)
        {
            MessageBus.Send(token, this, e);
        }

        protected void SendMessage<TOutgoing, TIncoming>(string token, NotificationEventArgs<TOutgoing, TIncoming> e)
        {
            MessageBus.Send(token, this, e);
        }

        protected void RegisterToReceiveMessages(string token, EventHandler<NotificationEventArgs> handler)
        {
            MessageBus.Register(token, handler);
        }

        protected void RegisterToReceiveMessages<TOutgoing>(string token, EventHandler<NotificationEventArgs<TOutgoing>> handler)
        {
            MessageBus.Register(token, handler);
        }

        protected void RegisterToReceiveMessages<TOutgoing, TIncoming>(string token, EventHandler<NotificationEventArgs<TOutgoing, TIncoming>> handler)
        {
            MessageBus.Register(token, handler);
        }

        #endregion
    }

    /// <summary>
    /// One bus for the whole process. A message reaches, synchronously and in the order they
    /// registered, every receiver of its token whose handler takes its payload type.
    /// </summary>
    internal static class MessageBus
    {
        private static readonly Dictionary<string, List<Delegate>> _receivers = new Dictionary<string, List<Delegate>>();

        public static void Register(string token, Delegate handler)
        {
            lock (_receivers)
            {
                List<Delegate> handlers;
                if (!_receivers.TryGetValue(token, out handlers))
                    _receivers[token] = handlers = new List<Delegate>();
                handlers.Add(handler);
            }
        }

        public static void Send<TArgs>(string token, object sender, TArgs e) where TArgs : EventArgs
        {
            Delegate[] handlers;
            lock (_receivers)
            {
                List<Delegate> registered;
                if (!_receivers.TryGetValue(token, out registered)) return;
                // A copy, so a receiver may register others while the message is delivered.
                handlers = registered.ToArray();
            }
            foreach (var handler in handlers)
            {
                var typedHandler = handler as EventHandler<TArgs>;
                if (typedHandler != null) typedHandler(sender, e);
            }
        }
    }
}
