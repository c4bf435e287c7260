/*
 * Code-behind for the visitors list control. When a print message carries its panel's key, it
 * prints its grid titled with the folder name. It follows DataContext changes so that it observes
 * the current visitors list model, and once that model closes it unregisters from the default
 * messenger.
 */
namespace Lanmerel.Keep.Windows
{
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Mvvm;
    using Properties;

    public partial class VisitorsListView : UserControl
    {
        private VisitorsListViewModel VisitorsListViewModel { get; set; }

        public VisitorsListView()
        {
            this.InitializeComponent();

            this.Messenger().Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                // Every open list receives the print broadcast; the key comparison keeps other
                // panels from printing.
                if (x.ItemKey == ((PanelViewModel)this.DataContext).Key)
                {
                    GlobalContext.PrintTableView((DevExpress.Xpf.Grid.TableView)this.VisitorsList.View, $"{Properties.Resources.Visitors_List_Report} {Properties.Resources._in} {this.VisitorsListViewModel.Folder.CommonName}");
                }
            });

            this.DataContextChanged += this.OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old model's handler is removed first, so only the current model's close can
            // unregister this view and the handler is never doubled.
            if (this.VisitorsListViewModel != null)
                this.VisitorsListViewModel.PropertyChanged -= this.PropertyChanged;
            this.VisitorsListViewModel = (VisitorsListViewModel)this.DataContext;
            
            if (this.VisitorsListViewModel != null)
                this.VisitorsListViewModel.PropertyChanged += this.PropertyChanged;
        }
        
        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Unregisters only on a change to IsClosed that leaves it true.
            if (e.PropertyName == "IsClosed" && this.VisitorsListViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
            }
        }
    }
}
