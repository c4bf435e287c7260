/*
 * Code-behind for the server panel. It passes the control's Loaded and Unloaded events to the
 * PanelViewModel in its DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ServerView.xaml
    /// </summary>
    public partial class ServerView : UserControl
    {
        public ServerView()
        {
            InitializeComponent();
            // The cast throws if the DataContext is not a PanelViewModel when the event fires.
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => { ((PanelViewModel)DataContext).Unloaded(); };
        }
    }
}
