/*
 * Carries an exception to event handlers; the property stays settable after construction.
 */
using System;

namespace Jaldalix._3DMaker.Events
{
    public class ExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }
}
