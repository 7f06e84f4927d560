using System;
using System.ComponentModel;
using System.Windows;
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
    }
}
