/*
 * Dialog window that forwards its Loaded and Unloaded events to the PanelViewModel set as its
 * DataContext, awaiting the asynchronous Loaded call.
 */
using System;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for RemovePluginSettingsView.xaml
    /// </summary>
    public partial class RemovePluginSettingsView : DialogWindow
    {
        public RemovePluginSettingsView()
        {
            InitializeComponent();

            this.Loaded += async (sender, e) =>
            {
                // DataContext must already hold a PanelViewModel when the window loads, or this
                // cast or call fails.
                await ((PanelViewModel)this.DataContext).Loaded();
            };

            this.Unloaded += (sender, e) =>
            {
                ((PanelViewModel)this.DataContext).Unloaded();
            };
        }
    }
}
