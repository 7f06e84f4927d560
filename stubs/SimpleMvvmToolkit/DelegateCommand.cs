// Stand-in for SimpleMvvmToolkit (not served): commands that call a delegate, enabled by another.
using System;
using System.Globalization;
using System.Windows.Input;

namespace SimpleMvvmToolkit
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Without canExecute the command is always enabled.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(ToArgument(parameter));
        }

        public void Execute(object parameter)
        {
            _execute(ToArgument(parameter));
        }

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// A command parameter written in XAML arrives as text, so it is converted; for example
        /// "2.5" gives 2.5 for a DelegateCommand&lt;double&gt;.
        /// </summary>
        private static T ToArgument(object parameter)
        {
            if (parameter == null) return default(T);
            if (parameter is T) return (T) parameter;
            return (T) Convert.ChangeType(parameter, typeof (T), CultureInfo.InvariantCulture);
        }
    }
}
