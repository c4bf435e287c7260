/*
 * Passes the control's load and unload events to the PanelViewModel held in its DataContext, and
 * turns hyphens in a MAC address editor into colons while keeping the caret where it was.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for SafrControllerView.xaml
    /// </summary>
    public partial class SafrControllerView : UserControl
    {
        public SafrControllerView()
        {
            InitializeComponent();
            // Each handler casts DataContext when the event fires, so a PanelViewModel must be set
            // by then.
            Loaded += async (sender, e) =>
            {
                await ((PanelViewModel)this.DataContext).Loaded();
            };
            Unloaded += (sender, e) =>
            {
                ((PanelViewModel)this.DataContext).Unloaded();
            };
        }

        private void MACAddressTextChanged(object sender, TextChangedEventArgs e)
        {
            TextEdit sDR = (TextEdit)sender;
            int start = sDR.SelectionStart;
            sDR.Text = sDR.Text.Replace("-", ":");
            // Each hyphen becomes one colon, so the length does not change and the saved caret
            // position still marks the same character.
            sDR.SelectionStart = start;
        }
    }
}
