/*
 * Code-behind for a DevExpress dialog window whose layout comes from the paired XAML.
 */
namespace Lanmerel.Keep.Windows {
  using System.Windows;
  using System.Windows.Controls;
  using DevExpress.Mvvm.UI;

  /// <summary>
  /// Interaction logic for TextMessageTemplateView.xaml
  /// </summary>
  public partial class TextMessageTemplateView : DialogWindow {
    public TextMessageTemplateView() {
      // Must run first so the generated fields for named elements are assigned.
      InitializeComponent();
    }
  }
}
