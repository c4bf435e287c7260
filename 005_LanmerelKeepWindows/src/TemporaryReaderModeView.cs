/*
 * Code-behind for a DevExpress dialog window whose content is declared in XAML.
 */
namespace Lanmerel.Keep.Windows {
  using System.Windows;
  using System.Windows.Controls;
  using DevExpress.Mvvm.UI;

  /// <summary>
  /// Interaction logic for TemporaryReaderModeView.xaml
  /// </summary>
  public partial class TemporaryReaderModeView : DialogWindow {
    public TemporaryReaderModeView() {
      // Named XAML elements are null until this runs.
      InitializeComponent();
    }
  }
}
