/*
 * Code-behind for a user control that passes its WPF Loaded and Unloaded events to the
 * PanelViewModel in its DataContext, awaiting the asynchronous Loaded call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using DevExpress.Mvvm.UI;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for WebHookView.xaml
    /// </summary>
    public partial class WebHookView : UserControl
    {
        public WebHookView()
        {
            InitializeComponent();

            Loaded += async (object sender, RoutedEventArgs e) =>
            {
                // The cast requires DataContext to be a PanelViewModel; any other type throws
                // here.
                await ((PanelViewModel)DataContext).Loaded();
            };

            Unloaded += (object sender, RoutedEventArgs e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }
    }
}
