/*
 * Code-behind for the views list control. It prints its grid when a print message targets its own
 * panel. It follows DataContext changes so that it watches the current views list model, and it
 * unregisters from the default messenger once that model reports it has closed.
 */
namespace Lanmerel.Keep.Windows
{
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Mvvm;
    using Properties;

    public partial class ViewsListView : UserControl
    {
        private ViewsListViewModel ViewsListViewModel { get; set; }

        public ViewsListView()
        {
            this.InitializeComponent();

            this.Messenger().Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                // The print broadcast reaches every open list, and only the panel whose key
                // matches the message's item key prints.
                if (x.ItemKey == ((PanelViewModel)this.DataContext).Key)
                {
                    GlobalContext.PrintTableView((DevExpress.Xpf.Grid.TableView)this.ViewsList.View, $"{Properties.Resources.Views_List_Report} {Properties.Resources._in} {this.ViewsListViewModel.Folder.CommonName}");
                }
            });

            this.DataContextChanged += this.OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaches from the previous model before taking the new one, so a replaced model can
            // no longer unregister this view and the handler is never attached twice.
            if (this.ViewsListViewModel != null)
                this.ViewsListViewModel.PropertyChanged -= this.PropertyChanged;
            this.ViewsListViewModel = (ViewsListViewModel)this.DataContext;
            
            if (this.ViewsListViewModel != null)
                this.ViewsListViewModel.PropertyChanged += this.PropertyChanged;
        }
        
        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only when IsClosed changes to true; other property changes and reopening are
            // ignored.
            if (e.PropertyName == "IsClosed" && this.ViewsListViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
            }
        }
    }
}
