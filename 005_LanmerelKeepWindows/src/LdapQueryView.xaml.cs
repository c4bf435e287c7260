/*
 * Forwards the control's Loaded and Unloaded events to the PanelViewModel held in DataContext,
 * awaiting the asynchronous Loaded call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Application = System.Windows.Application;
using UserControl = System.Windows.Controls.UserControl;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for LdapQueryView.xaml
    /// </summary>
    public partial class LdapQueryView : UserControl
    {
        public LdapQueryView()
        {
            InitializeComponent();
            Loaded += async (object sender, RoutedEventArgs e) =>
            {
                // The cast throws if DataContext is not a PanelViewModel when the control loads or
                // unloads.
                await ((PanelViewModel)DataContext).Loaded();
            };
            Unloaded += (object sender, RoutedEventArgs e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }
    }
}
