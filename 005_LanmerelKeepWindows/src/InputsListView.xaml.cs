/*
 * Code-behind for the inputs grid. It prints the table when a print message targets its panel, and
 * it follows its view model so that it stops listening once that view model closes. The Messenger
 * registration made in the constructor is removed only when IsClosed becomes true.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
  /// <summary>
  /// Interaction logic for InputsListView.xaml
  /// </summary>
  public partial class InputsListView : UserControl
  {
    private InputsListViewModel InputsListViewModel { get; set; }
    public InputsListView()
    {
      InitializeComponent();
      Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
      {
        // Print requests arrive as RefreshRequired on the Print token. Only the request whose
        // ItemKey matches this panel's key prints, with a title built from resources and the
        // folder name.
        if (x.ItemKey == ((PanelViewModel)DataContext).Key)
        {
          GlobalContext.PrintTableView(InputsList.View, $"{Properties.Resources.Inputs_List_Report} {Properties.Resources._in} {InputsListViewModel.Folder.CommonName}", false);
        }
      });

      DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Detaches from the previous view model before switching, so a replaced DataContext no
      // longer triggers unregistration. The cast throws if the new context is of another type.
      if (InputsListViewModel != null)
        InputsListViewModel.PropertyChanged -= PropertyChanged;
      InputsListViewModel = (InputsListViewModel)DataContext;
      if (InputsListViewModel != null)
        InputsListViewModel.PropertyChanged += PropertyChanged;
    }

    private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(InputsListViewModel.IsClosed) && InputsListViewModel.IsClosed)
      {
        Messenger.Default.Unregister(this);
      }
    }
  }

}
