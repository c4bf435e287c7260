/*
 * Forwards Loaded and Unloaded to the PanelViewModel in DataContext, and handles two editor
 * events: dashes typed in a MAC address become colons, and losing focus commits the displayed
 * text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Data;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
  /// <summary>
  /// Interaction logic for DownstreamView.xaml
  /// </summary>
  public partial class DownstreamView : UserControl
  {
    public DownstreamView() {
      this.InitializeComponent();
      this.Loaded += async (sender, e) => {
        await ((PanelViewModel)this.DataContext).Loaded();
      };
      this.Unloaded += (sender, e) => {
        ((PanelViewModel)this.DataContext).Unloaded();
      };
    }

    private void MACAddressTextChanged(object sender, TextChangedEventArgs e)
    {
      var textBox = (DevExpress.Xpf.Editors.TextEdit)sender;

      // Replace keeps the length, so "AA-BB" becomes "AA:BB" and the caret position saved here
      // still lands on the same character.
      int selectionStart = textBox.SelectionStart;

      textBox.Text = textBox.Text.Replace("-", ":");

      textBox.SelectionStart = selectionStart;
    }

    private void TextEdit_LostFocus(object sender, RoutedEventArgs e)
    {
      var textEdit = (DevExpress.Xpf.Editors.TextEdit)sender;

      // When they differ, the shown text becomes the bound EditValue.
      if (!textEdit.DisplayText.Equals(textEdit.EditValue))
      {
        textEdit.EditValue = textEdit.DisplayText;
      }
    }
  }
}
