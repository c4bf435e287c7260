/*
 * This code-behind forwards the control's Loaded and Unloaded events to the panel view model in
 * its DataContext. It also watches the schedule view model so that an open item associations view
 * is closed when the schedule is marked closed.
 */
using DevExpress.Xpf.Scheduler;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ScheduleView.xaml
    /// </summary>
    public partial class ScheduleView : UserControl
    {
        private ScheduleViewModel ScheduleViewModel { get; set; }

        #region Constructor
        public ScheduleView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            // Both lambdas require the DataContext to be a PanelViewModel when the event fires.
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing from the old context first means each change is handled once, and the
            // old view model stops calling this view.
            if (ScheduleViewModel != null)
                ScheduleViewModel.PropertyChanged -= PropertyChanged;
            // Assumes every DataContext assigned is a ScheduleViewModel; the handler is detached
            // from a previous context.
            ScheduleViewModel = (ScheduleViewModel)DataContext;
            if (ScheduleViewModel != null)
                ScheduleViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ScheduleViewModel.IsClosed))
            {
                // Nothing happens when IsClosed turns false or when no associations view model
                // exists.
                if (ScheduleViewModel.IsClosed)
                {
                    if (ScheduleViewModel.ItemAssociationsViewModel != null)
                        ScheduleViewModel.ItemAssociationsViewModel.ItemAssociationsView.Close();   
                }
            }
        }
        #endregion
    }
}
