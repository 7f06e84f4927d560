/*
 * Lets the user pick image files from a standard open dialog, either several at once or just one.
 * Each call builds a fresh dialog that uses the filter from the resources, starts in the user's
 * Pictures folder and defaults to .jpg. A cancelled or closed dialog gives null rather than an
 * empty result.
 */
using Microsoft.Win32;
using Jaldalix._3DMaker.Properties;

using System;

namespace Jaldalix._3DMaker.Dialogs
{
    class SelectedImageFilesProvider : ISelectedImageFilesProvider
    {
        #region ISelectedImageFilesProvider implementation

        public string[] GetImageFilePaths()
        {
            var dialog = new OpenFileDialog
            {
                Filter = Resources.ImageFilesFilter,  
                Multiselect = true,
                DefaultExt = ".jpg",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)
            };

            var result = dialog.ShowDialog();
            // ShowDialog returns a nullable bool, and GetValueOrDefault turns null into false, so
            // paths come back only when the user confirms.
            if (result.GetValueOrDefault() == true)
            {
                return dialog.FileNames;
            }

            else
                return null;
        }

        public string GetImageFilePath()
        {
            var dialog = new OpenFileDialog
            {
                Filter = Resources.ImageFilesFilter,
                Multiselect = false,
                DefaultExt = ".jpg",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)
            };

            var result = dialog.ShowDialog();
            if (result.GetValueOrDefault() == true)
            {
                return dialog.FileName;
            }

            else
                return null;
        }

        #endregion
    }
}
