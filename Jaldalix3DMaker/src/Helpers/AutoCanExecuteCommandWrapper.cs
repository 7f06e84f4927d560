using System;
using System.Windows.Input;

namespace Jaldalix._3DMaker.Helpers
{
    /// <summary>
    /// Lets WPF ask the wrapped command again whenever the command manager suggests it, for
    /// example after a click or a key press, so its enabled state follows the view model.
    /// </summary>
    public class AutoCanExecuteCommandWrapper : ICommand
    {
        private readonly ICommand _wrappedCommand;

        public AutoCanExecuteCommandWrapper(ICommand wrappedCommand)
        {
            _wrappedCommand = wrappedCommand;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _wrappedCommand.CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _wrappedCommand.Execute(parameter);
        }
    }
}
