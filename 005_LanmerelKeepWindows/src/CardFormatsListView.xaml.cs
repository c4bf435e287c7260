/*
 * Prints the card formats grid when a RefreshRequired message sent under Tokens.Print carries this
 * panel's key as its item key. It follows its DataContext so it can watch the view model's
 * IsClosed property. Once that turns true, it drops all its messenger registrations, so a closed
 * panel stops answering print requests.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.Windows.Properties;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class CardFormatsListView : UserControl
    {
        #region Constructor

        public CardFormatsListView()
        {
            InitializeComponent();

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, (x) =>
            {
                //if item key is the same, fire event
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    // The report title is the localized list name, the localized word for "in",
                    // and the folder's common name.
                    GlobalContext.PrintTableView(CardFormatsList.View, Properties.Resources.Card_Formats_List_Report + " " + Properties.Resources._in + " " + CardFormatsListViewModel.Folder.CommonName);
                }
            });


            DataContextChanged += OnDataContextChanged;
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (CardFormatsListViewModel != null)
                CardFormatsListViewModel.PropertyChanged -= PropertyChanged;
            // The old view model is unhooked first, so a replaced view model closing cannot
            // unregister this view. A null DataContext leaves the property null and nothing is
            // attached.
            CardFormatsListViewModel = (CardFormatsListViewModel)DataContext;
            if (CardFormatsListViewModel != null)
                CardFormatsListViewModel.PropertyChanged += PropertyChanged;
        }

        void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CardFormatsListViewModel.IsClosed) && CardFormatsListViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
            }
        }

        #endregion

        #region Properties

        CardFormatsListViewModel CardFormatsListViewModel { get; set; }

        #endregion
    }
}
