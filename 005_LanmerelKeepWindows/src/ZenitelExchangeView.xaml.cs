/*
 * Code-behind for a panel that forwards Loaded and Unloaded to the PanelViewModel in DataContext
 * and turns dashes into colons as a MAC address is typed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ZenitelExchangeView.xaml
    /// </summary>
    public partial class ZenitelExchangeView : UserControl
    {
        public ZenitelExchangeView()
        {
            InitializeComponent();
            Loaded += async (object sender, RoutedEventArgs e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (object sender, RoutedEventArgs e) => ((PanelViewModel)DataContext).Unloaded();
        }

        private void MACAddressTextChanged(object sender, TextChangedEventArgs e)
        {
            var textEdit = (TextEdit)sender;
            // Swapping "-" for ":" keeps the length, so the saved caret index stays valid; typing
            // "-" after "AA" gives "AA:" with the caret still at 3, and the TextChanged event that
            // the assignment raises finds no dash.
            var index = textEdit.SelectionStart;
            textEdit.Text = textEdit.Text.Replace("-", ":");
            textEdit.SelectionStart = index;
        }
    }
}
