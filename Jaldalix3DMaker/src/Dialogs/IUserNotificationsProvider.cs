/*
 * Asks the user questions and shows messages, errors and longer texts.
 */
namespace Jaldalix._3DMaker.Dialogs
{
    public interface IUserNotificationsProvider
    {
        bool AskUser(string questionMessage);
        /// <summary>
        /// The nullable result leaves room for a cancel answer besides true and false.
        /// </summary>
        bool? AskUserWithCancel(string questionMessage);
        void NotifyError(string errorMessage);
        void Notify(string message);
        void ExtendedNotify(string message, string content);
    }
}
