/*
 * Code-behind for a WPF control that lets the user pick a working folder with the Windows Forms
 * folder browser and puts the chosen path into the working-directory text box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Jaldalix._3DMaker.Properties;

namespace Jaldalix._3DMaker.Views
{
    public partial class CreateProjectControl 
    {
        public CreateProjectControl()
        {            
            InitializeComponent();
        }

        private void BrowseButtonClick(object sender, RoutedEventArgs e)
        {
            // The dialog starts at Documents. If the user cancels, the text box is left as it was.
            var folderDialog = new FolderBrowserDialog
            {
                RootFolder = Environment.SpecialFolder.Personal,
                ShowNewFolderButton = true,
                Description = Properties.Resources.SelectWorkingFolder
            };
            var result = folderDialog.ShowDialog();

            if (result == DialogResult.OK)
                workingDirectoryTextBox.Text = folderDialog.SelectedPath;
        }
    }
}
