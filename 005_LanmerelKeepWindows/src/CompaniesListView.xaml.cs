/*
 * Prints the companies grid when a RefreshRequired message under Tokens.Print names this panel's
 * key as its item key. It tracks the current DataContext to observe the view model's IsClosed
 * property, and on close it removes all of this view's messenger registrations so the dead panel
 * no longer prints.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.Windows.Properties;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for CompaniesListView.xaml
    /// </summary>
    public partial class CompaniesListView : UserControl
    {
        #region Constructor

        public CompaniesListView()
        {
            InitializeComponent();

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, (x) =>
            {
                //if item key is the same, fire event
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    // The title joins the localized report name, the localized "in" and the
                    // folder's common name with spaces.
                    GlobalContext.PrintTableView(CompaniesList.View, Properties.Resources.Companies_List_Report + " " + Properties.Resources._in + " " + CompaniesListViewModel.Folder.CommonName);
                }
            });


            DataContextChanged += OnDataContextChanged;
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (CompaniesListViewModel != null)
                CompaniesListViewModel.PropertyChanged -= PropertyChanged;
            // Detaching from the previous view model before attaching to the new one keeps a stale
            // view model's close from unregistering this view. If the DataContext is null, nothing
            // is attached.
            CompaniesListViewModel = (CompaniesListViewModel)DataContext;
            if (CompaniesListViewModel != null)
                CompaniesListViewModel.PropertyChanged += PropertyChanged;
        }

        void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CompaniesListViewModel.IsClosed) && CompaniesListViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
            }
        }

        #endregion

        #region Properties

        CompaniesListViewModel CompaniesListViewModel { get; set; }

        #endregion
    }
}
