/*
 * Shows messages and questions to the user in WPF message boxes, each titled with the application
 * name from resources. The question methods turn the pressed button into a bool or a nullable bool
 * for the caller, and the notify methods return nothing. ExtendedNotify instead uses an Ookii task
 * dialog whose text may contain clickable links.
 */
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using Ookii.Dialogs.Wpf;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.MessageBox;

namespace Jaldalix._3DMaker.Dialogs
{
    public class UserNotificationsProvider : IUserNotificationsProvider
    {
        private readonly string _title = Properties.Resources.ApplicationName;

        public bool AskUser(string questionMessage)
        {
            MessageBoxResult result = MessageBox.Show(questionMessage, _title,
                                                      MessageBoxButton.YesNo,
                                                      MessageBoxImage.Question);
            return result == MessageBoxResult.Yes;
        }

        public bool? AskUserWithCancel(string questionMessage)
        {
            MessageBoxResult result = MessageBox.Show(questionMessage, _title,
                                                      MessageBoxButton.YesNoCancel,
                                                      MessageBoxImage.Question);
            // Yes maps to true, No to false, and Cancel to null. With this button set, closing the
            // box also reports Cancel.
            switch (result)
            {
                case MessageBoxResult.Yes: return true;
                case MessageBoxResult.No: return false;
                case MessageBoxResult.Cancel: return null;
            }
            // Any other result also maps to null.
            return null;
        }

        public void NotifyError(string errorMessage)
        {
            MessageBox.Show(errorMessage, _title,
                            MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void Notify(string message)
        {
            MessageBox.Show(message, _title,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
        }

        public void ExtendedNotify(string message, string content)
        {
            // When the OS does not support task dialogs, a plain message box with fixed text
            // appears instead, and neither message nor content is shown.
            if (TaskDialog.OSSupportsTaskDialogs)
            {
                using (TaskDialog dialog = new TaskDialog())
                {
                    dialog.WindowTitle = _title;
                    dialog.MainInstruction = message;
                    dialog.Content = content;
                    dialog.EnableHyperlinks = true;
                    TaskDialogButton button = new TaskDialogButton(Ookii.Dialogs.Wpf.ButtonType.Ok);
                    dialog.Buttons.Add(button);
                    // The Href of each clicked link goes to Process.Start, which hands it to the
                    // shell to open.
                    dialog.HyperlinkClicked +=
                        (sender, args) => System.Diagnostics.Process.Start(args.Href);
                    dialog.Show();
                }
            }
            else
            {
                MessageBox.Show("This operating system does not support.", _title);
            }
        }
    }
}
