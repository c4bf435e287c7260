
/*
 * Dialog window whose load handler passes control to the bound view model's asynchronous Loaded
 * step.
 */
using System.Windows;

namespace Lanmerel.Keep.Windows {
  /// <summary>
  /// Interaction logic for FolderView.xaml.
  /// </summary>
  public partial class FolderView : DialogWindow{

    public FolderView() {
      this.InitializeComponent();
    }

    async void FolderLoaded( object sender, RoutedEventArgs e ){
      // DataContext must already hold a FolderViewModel, or this cast or call throws.
      await ((FolderViewModel)this.DataContext).Loaded();
    }
     
  }
}
