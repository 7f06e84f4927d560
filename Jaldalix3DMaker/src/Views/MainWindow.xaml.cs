using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Data;
using Jaldalix._3DMaker.ViewModels;
using SimpleMvvmToolkit;

namespace Jaldalix._3DMaker.Views
{
    /// <summary>
    /// Closing is first offered to the other parts through MainViewModel.NotifyClosing; the
    /// window closes only once CloseNotice comes back.
    /// </summary>
    public partial class MainWindow
    {
        private readonly MainViewModel _mainViewModel;
        private bool _closeConfirmed;

        public MainWindow()
        {
            InitializeComponent();

            _mainViewModel = (MainViewModel) DataContext;
            _mainViewModel.CloseNotice += OnCloseNotice;
        }

        /// <summary>
        /// At start no project is open, so the project manager is shown first.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ShowProjectManager();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (_closeConfirmed)
                return;
            e.Cancel = true;
            _mainViewModel.NotifyClosing();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            _mainViewModel.NotifyDisposing();
        }

        /// <summary>
        /// The notice can arrive while Closing is still running, where Close may not be called,
        /// so the window closes after it.
        /// </summary>
        private void OnCloseNotice(object sender, NotificationEventArgs e)
        {
            _closeConfirmed = true;
            Dispatcher.BeginInvoke(new Action(Close));
        }

        private void ProjectManagerClick(object sender, RoutedEventArgs e)
        {
            ShowProjectManager();
        }

        private void ShowProjectManager()
        {
            new ProjectManagerView { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// FinishCalibration is a method, not a command, so the Finish button calls it here.
        /// </summary>
        private void FinishCalibrationClick(object sender, RoutedEventArgs e)
        {
            ((CalibrationWizardViewModel) ((FrameworkElement) sender).DataContext).FinishCalibration();
        }

        /// <summary>
        /// WebBrowser.Source is not bindable, so the preview follows the bound PreviewUrl text.
        /// </summary>
        private void PreviewUrlUpdated(object sender, DataTransferEventArgs e)
        {
            RefreshPreview();
        }

        private void PreviewExpanded(object sender, RoutedEventArgs e)
        {
            RefreshPreview();
        }

        /// <summary>
        /// The page is loaded only once the script has written it, so a missing file is skipped.
        /// </summary>
        private void RefreshPreview()
        {
            var previewUrl = previewUrlText.Text;
            if (string.IsNullOrEmpty(previewUrl) || !File.Exists(previewUrl))
                return;
            previewBrowser.Navigate(new Uri(previewUrl));
        }
    }
}
