// Stand-in for Ookii.Dialogs.Wpf: a button shown by a TaskDialog and returned by its Show method.
namespace Ookii.Dialogs.Wpf
{
    /// <summary>
    /// One button of a <see cref="TaskDialog"/>. Add it to <see cref="TaskDialog.Buttons"/>;
    /// <see cref="TaskDialog.Show"/> returns the instance the user pressed.
    /// </summary>
    public class TaskDialogButton
    {
        #region Fields

        private readonly ButtonType _buttonType;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a standard button. Its caption follows from the type, for example "OK" for
        /// <see cref="Wpf.ButtonType.Ok"/>.
        /// </summary>
        public TaskDialogButton(ButtonType type)
        {
            _buttonType = type;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The standard button this instance stands for.
        /// </summary>
        public ButtonType ButtonType
        {
            get { return _buttonType; }
        }

        #endregion
    }
}
