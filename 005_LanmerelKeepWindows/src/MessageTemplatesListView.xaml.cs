/*
 * Code-behind for the message template grid. It prints the grid when a matching print message
 * arrives and stops listening when its view model closes. The messenger registration is made once
 * in the constructor and removed only through the IsClosed check, which depends on
 * OnDataContextChanged having attached the handler to the current view model.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for MessageTemplatesListView.xaml
    /// </summary>
    public partial class MessageTemplatesListView : UserControl
    {
        MessageTemplatesListViewModel MessageTemplatesListViewModel { get; set; }

        public MessageTemplatesListView()
        {
            InitializeComponent();

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                // The DataContext's panel key filters print requests, so other open lists ignore
                // this one; the report title ends with the folder's common name.
                if (x.ItemKey == (DataContext as PanelViewModel).Key)
                    Windows.GlobalContext.PrintTableView((TableView)MessageTemplatesList.View, $"{Properties.Resources.Message_Templates_List_Report} {Properties.Resources._in} {MessageTemplatesListViewModel.Folder.CommonName}");
            });
            
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// The old model is detached before the new one is attached, so a replaced model no longer
        /// holds this view through its event.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (MessageTemplatesListViewModel != null)
                MessageTemplatesListViewModel.PropertyChanged -= PropertyChanged;
            MessageTemplatesListViewModel = (MessageTemplatesListViewModel)DataContext;

            if (MessageTemplatesListViewModel != null)
                MessageTemplatesListViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MessageTemplatesListViewModel.IsClosed) && MessageTemplatesListViewModel.IsClosed)
                Messenger.Default.Unregister(this);
        }
    }
}
