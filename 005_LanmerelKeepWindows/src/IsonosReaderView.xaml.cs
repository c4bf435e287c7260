/*
 * Forwards the view's load and unload to its PanelViewModel and rewrites dashes in the MAC address
 * box as colons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows;

/// <summary>
///     Interaction logic for IsonosReaderView.xaml
/// </summary>
public partial class IsonosReaderView : UserControl
{
    public IsonosReaderView()
    {
        InitializeComponent();
        // The view must have a PanelViewModel as DataContext by load time, or the cast throws.
        Loaded += async (_, _) => await ((PanelViewModel) DataContext).Loaded();
        Unloaded += (_, _) => ((PanelViewModel) DataContext).Unloaded();
    }

    private void MACAddressTextChanged(object sender, TextChangedEventArgs e)
    {
        var textEdit1 = (TextEdit) sender;
        var selectionStart = textEdit1.SelectionStart;
        textEdit1.Text = textEdit1.Text.Replace("-", ":");
        // Assigning Text moves the caret, so it is put back; swapping dash for colon keeps the
        // length, so the saved position still fits.
        textEdit1.SelectionStart = selectionStart;
    }
}
