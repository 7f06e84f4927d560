// Stand-in for Ookii.Dialogs.Wpf: the kinds of standard button a TaskDialog can show.
namespace Ookii.Dialogs.Wpf
{
    /// <summary>
    /// The standard buttons a <see cref="TaskDialogButton"/> can stand for. Only the one the
    /// program uses is defined.
    /// </summary>
    public enum ButtonType
    {
        /// <summary>
        /// An "OK" button.
        /// </summary>
        Ok
    }
}
