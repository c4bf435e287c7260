/*
 * Code-behind for a user control that forwards its Loaded and Unloaded events to the
 * PanelViewModel in its DataContext. This lets the view model start and stop its work with the
 * control's lifetime.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Layout.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using Image = System.Drawing.Image;

namespace Lanmerel.Keep.Windows 
{
    /// <summary>
    /// Interaction logic for TriggerAndProcedureView.xaml
    /// </summary>
    public partial class TriggerAndProcedureView : UserControl
    {
        public TriggerAndProcedureView()
        {
            InitializeComponent();
            Loaded += Panel_Loaded;
            Unloaded += Panel_Unloaded;
        }

        private async void Panel_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already be a PanelViewModel; any other type makes the cast throw.
            var viewModel = (PanelViewModel)DataContext;
            await viewModel.Loaded();
        }

        /// <summary>
        /// Unloaded is called synchronously and is not awaited, unlike Loaded.
        /// </summary>
        private void Panel_Unloaded(object sender, RoutedEventArgs e)
        {
            var viewModel = (PanelViewModel)DataContext;
            viewModel.Unloaded();
        }
    }
}
