/*
 * Collects every message raised by the shared Log into one growing text for display. The
 * constructor turns on event output and date, type and class-name marking, then subscribes to the
 * event. Each message is appended after a newline, so the text starts with an empty line.
 */
using Jaldalix.OxLogger;
using SimpleMvvmToolkit;
using System;
using System.Linq.Expressions;

namespace Jaldalix._3DMaker.ViewModels
{
    public class LogOutputViewModel : ViewModelBase<LogOutputViewModel>
    {
        private string _logText;
        public string LogText
        {
            get { return _logText; }
            set
            {
                _logText = value;
                NotifyPropertyChanged(m => LogText);
            }
        }
        
        public LogOutputViewModel()
        {
            Log.LogToEventEnabled = true;
            Log.DateMarked = true;
            Log.TypeMarked = true;
            Log.ClassNameMarked = true;
            Log.MessageAdded += OnLogMessageAdded;
        }

        private void OnLogMessageAdded(string message, Log.MessageType type)
        {
            LogText += Environment.NewLine + message;
        }
    }
}
