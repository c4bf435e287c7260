/*
 * Forwards this control's Loaded and Unloaded events to the PanelViewModel in its DataContext,
 * awaiting the asynchronous Loaded call and calling Unloaded directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
  /// <summary>
  /// Interaction logic for DoorView.xaml
  /// </summary>
  public partial class DoorView : UserControl
  {
    public DoorView() {
      this.InitializeComponent();
      Loaded += async (sender, e) => {
        await ((PanelViewModel)this.DataContext).Loaded();
      };
      Unloaded += (sender, e) => {
        ((PanelViewModel)this.DataContext).Unloaded();
      };
    }
  }
}
