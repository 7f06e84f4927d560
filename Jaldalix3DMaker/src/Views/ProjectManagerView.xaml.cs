/*
 * Code-behind for a view that takes its view model from the DataContext set in XAML and closes
 * itself when the view model raises CloseProjectManagerNotice.
 */
using System.Windows;
using Jaldalix._3DMaker.ViewModels;
using SimpleMvvmToolkit;
using System.Windows.Controls;
using Microsoft.Win32;
using Jaldalix._3DMaker.Models.Projects;
using Jaldalix._3DMaker.Models;
using System.Windows.Forms;

namespace Jaldalix._3DMaker.Views
{
    public partial class ProjectManagerView
    {
        private readonly ProjectManagerViewModel _projectManagerViewModel;

        public ProjectManagerView()
        {
            InitializeComponent();

            // DataContext must already be a ProjectManagerViewModel after InitializeComponent.
            // Otherwise the cast or the subscription fails here.
            _projectManagerViewModel = (ProjectManagerViewModel) DataContext;
            _projectManagerViewModel.CloseProjectManagerNotice += OnCloseProjectManagerNotice;
        }

        private void OnCloseProjectManagerNotice(object sender, NotificationEventArgs e)
        {
            // Unsubscribing before closing means the handler runs once and the view model stops
            // referencing this view.
            _projectManagerViewModel.CloseProjectManagerNotice -= OnCloseProjectManagerNotice;

            Close();
        }   
    }
}
