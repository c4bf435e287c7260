/*
 * Code-behind for the Kone cabin access grid. It prints the grid when a matching print message
 * arrives, and it unregisters from the Messenger once its view model reports IsClosed. The view
 * model reference is swapped on every DataContext change, so only the current view model can
 * trigger unregistration.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
  /// <summary>
  /// Interaction logic for KoneCabinAccessListView.xaml
  /// </summary>
  public partial class KoneCabinAccessListView : UserControl
  {
    private KoneCabinAccessListViewModel KoneCabinAccessListViewModel { get; set; }

    public KoneCabinAccessListView()
    {
      InitializeComponent();
      Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
      {
        // Only the print request whose ItemKey equals this panel's key prints, and the folder name
        // goes into the report title.
        if (x.ItemKey == ((PanelViewModel)DataContext).Key)
        {
          GlobalContext.PrintTableView(KoneCabinList.View, $"{Properties.Resources.Kone_Cabin_Access_List_Report} {Properties.Resources._in} {KoneCabinAccessListViewModel.Folder.CommonName}", false);
        }
      });
      DataContextChanged += OnDataContextChanged;
    }

    /// <summary>
    /// Throws if a non-null DataContext is not a KoneCabinAccessListViewModel.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Unsubscribes from the old view model first, so a replaced context cannot unregister this
      // view.
      if (KoneCabinAccessListViewModel != null)
        KoneCabinAccessListViewModel.PropertyChanged -= PropertyChanged;
      KoneCabinAccessListViewModel = (KoneCabinAccessListViewModel)DataContext;
      if (KoneCabinAccessListViewModel != null)
        KoneCabinAccessListViewModel.PropertyChanged += PropertyChanged;
    }

    private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Unregistering removes every registration for this view, including the print handler.
      if (e.PropertyName == nameof(KoneCabinAccessListViewModel.IsClosed) && KoneCabinAccessListViewModel.IsClosed)
      {
        Messenger.Default.Unregister(this);
      }
    }
  }

}
