/*
 * Prints the configuration templates grid when a RefreshRequired message sent under Tokens.Print
 * carries this panel's key. It follows DataContext changes to listen to the view model's IsClosed
 * property. When the view model closes, it removes every messenger registration this view holds,
 * so a closed panel no longer responds to print requests.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.Windows.Properties;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class ConfigurationTemplatesListView : UserControl
    {
        #region Constructor

        public ConfigurationTemplatesListView()
        {
            InitializeComponent();

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, (x) =>
            {
                //if item key is the same, fire event
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    // The report title is the localized list name, the localized "in", and the
                    // folder's common name, separated by spaces.
                    GlobalContext.PrintTableView(ConfigurationTemplatesList.View, Properties.Resources.Configuration_Templates_List_Report + " " + Properties.Resources._in + " " + ConfigurationTemplatesListViewModel.Folder.CommonName);
                }
            });


            DataContextChanged += OnDataContextChanged;
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ConfigurationTemplatesListViewModel != null)
                ConfigurationTemplatesListViewModel.PropertyChanged -= PropertyChanged;
            // The previous view model is unhooked before the new one is hooked, so only the
            // current view model's close can unregister this view. A null DataContext attaches
            // nothing.
            ConfigurationTemplatesListViewModel = (ConfigurationTemplatesListViewModel)DataContext;
            if (ConfigurationTemplatesListViewModel != null)
                ConfigurationTemplatesListViewModel.PropertyChanged += PropertyChanged;
        }

        void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ConfigurationTemplatesListViewModel.IsClosed) && ConfigurationTemplatesListViewModel.IsClosed)
            {
                Messenger.Default.Unregister(this);
            }
        }

        #endregion

        #region Properties

        ConfigurationTemplatesListViewModel ConfigurationTemplatesListViewModel { get; set; }

        #endregion
    }
}
