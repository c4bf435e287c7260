using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Lanmerel.Keep.Windows {
  public partial class AssignedObjectsView : UserControl {
    private AssignedObjectsViewModel AssignedObjectsViewModel {get; set;}

    public AssignedObjectsView() {
      InitializeComponent();
      // Print requests arrive on the Print token; only the panel whose key matches the message
      // prints, so other open panels ignore it.
      Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x => {
        if (x.ItemKey == ((PanelViewModel)DataContext).Key) {
          GlobalContext.PrintTableView((TableView)AssignedObjects.View, Properties.Resources.Assigned_Objects_Report + " " + Properties.Resources.For + " " + AssignedObjectsViewModel.KeepObject.CommonName);
        }
      });

      // Sets the parent for this class, which is likely to be a tab.  We need this so we can listen for
      // changes in the IsSelected/IsClosed properties of the tab and act accordingly.
      DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
      if (AssignedObjectsViewModel != null)
        AssignedObjectsViewModel.PropertyChanged -= PropertyChanged;
      // The cast assumes DataContext is always an AssignedObjectsViewModel; any other context
      // throws here.
      AssignedObjectsViewModel = (AssignedObjectsViewModel) DataContext;
      if (AssignedObjectsViewModel != null)
        AssignedObjectsViewModel.PropertyChanged += PropertyChanged;
    }

    private void PropertyChanged(object sender, PropertyChangedEventArgs e) {
      // Unregistering on close stops a closed tab from still answering print messages.
      if (e.PropertyName == "IsClosed" && AssignedObjectsViewModel.IsClosed) {
        Messenger.Default.Unregister(this);
      }
    }
  }
}
