/*
 * Code-behind for the projects grid. On a print request sent with the print token, it prints the
 * grid only when the request's item key matches the key of its own panel, and titles the report
 * with the folder's name. It follows DataContext changes so that it always watches the current
 * view model. When that view model reports that it has closed, the view drops its messenger
 * registrations.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class ProjectsListView : UserControl
    {
        ProjectsListViewModel ProjectsListViewModel { get; set; }

        public ProjectsListView()
        {
            InitializeComponent();

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                // Print requests go to every open list view, so this key test picks the one panel
                // that should print.
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    GlobalContext.PrintTableView(ProjectsList.View, Properties.Resources.Projects_List_Report + " " + Properties.Resources._in + " " + ProjectsListViewModel.Folder.CommonName);
            });

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(Object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (ProjectsListViewModel != null)
                ProjectsListViewModel.PropertyChanged -= PropertyChanged;
            ProjectsListViewModel = (ProjectsListViewModel)DataContext;

            // The handler is detached from the old context and attached to the new one on every
            // DataContext change.
            if (ProjectsListViewModel != null)
                ProjectsListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Unregister(this) removes every registration this view holds, including the print
            // handler, so a closed panel no longer answers print requests.
            if (e.PropertyName == nameof(ProjectsListViewModel.IsClosed) && ProjectsListViewModel.IsClosed)
                Messenger.Default.Unregister(this);
        }
    }
}
