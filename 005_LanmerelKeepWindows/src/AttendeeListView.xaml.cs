using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using System.ComponentModel;

namespace Lanmerel.Keep.Windows {
  public partial class AttendeeListView : UserControl {
    private AttendeeListViewModel AttendeeListViewModel {get; set;}

    public AttendeeListView() {
      InitializeComponent();
      Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x => {
        // Only the panel whose key matches the print message prints its grid.
        if(x.ItemKey == ((PanelViewModel)DataContext).Key) {
          GlobalContext.PrintTableView((TableView)AttendeeList.View, Properties.Resources.Visitors_List_Report + " " + Properties.Resources._in + " " + AttendeeListViewModel.Folder.CommonName);
        }
      });

      // Sets the parent for this class, which is likely to be a tab.  We need this so we can listen for
      // changes in the IsSelected/IsClosed properties of the tab and act accordingly.
      DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
      if (AttendeeListViewModel != null)
        AttendeeListViewModel.PropertyChanged -= PropertyChanged;
      // The cast assumes DataContext is always an AttendeeListViewModel.
      AttendeeListViewModel = (AttendeeListViewModel) DataContext;
      if (AttendeeListViewModel != null)
        AttendeeListViewModel.PropertyChanged += PropertyChanged;
    }

    private void PropertyChanged(object sender, PropertyChangedEventArgs e) {
      // Stops a closed panel from receiving further print requests.
      if (e.PropertyName == "IsClosed" && AttendeeListViewModel.IsClosed) {
        Messenger.Default.Unregister(this);
      }
    }
  }
}
