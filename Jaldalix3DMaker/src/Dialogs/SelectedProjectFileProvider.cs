/*
 * Lets the user pick one project file in an open-file dialog that starts in a named folder below
 * the user's documents folder.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Jaldalix._3DMaker.Properties;

namespace Jaldalix._3DMaker.Dialogs
{
    class SelectedProjectFileProvider : ISelectedProjectFileProvider
    {
        private readonly string _workingDirectory;

        public SelectedProjectFileProvider(string workingDirectoryName)
        {
            // Personal is the user's documents folder; the working folder is only named here, not
            // created.
            _workingDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), workingDirectoryName);
        }

        /// <summary>
        /// Opens at the default working directory and returns null when the dialog is cancelled.
        /// </summary>
        public string GetProjectFilePath()
        {
            var dialog = new OpenFileDialog
            {
                Filter = Resources.ProjectFilesFilter,
                Multiselect = false,
                DefaultExt = ".3dm",
                InitialDirectory = _workingDirectory
            };

            var result = dialog.ShowDialog();
            // GetValueOrDefault turns both false and null into false, so only a confirmed choice
            // returns a path.
            return result.GetValueOrDefault() ? dialog.FileName : null;
        }
    }
}
