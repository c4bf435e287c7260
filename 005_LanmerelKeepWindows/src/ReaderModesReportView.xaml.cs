using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class ReaderModesReportView : UserControl
    {
        public ReaderModesReportView()
        {
            InitializeComponent();

            // Every panel receives the same Print broadcast, so only the one whose view model key
            // matches the message prints. The handler casts DataContext, so a message arriving
            // before it is set throws.
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    // A null caption prints as an empty header.
                    var caption = ((ReaderModesReportViewModel)DataContext).Caption ?? "";
                    GlobalContext.PrintTableView((TableView)GridControl.View, caption, true);
                }
            });

            Loaded += async (sender, e) =>
            {
                await ((PanelViewModel)DataContext).Loaded();
            };

            Unloaded += (sender, e) =>
            {
                LocalUnloaded();
            };
        }

        /// <summary>
        /// Unregistering stops an unloaded panel from answering later print requests; reloading
        /// does not re-register, since registration happens only in the constructor.
        /// </summary>
        public virtual void LocalUnloaded()
        {
            ((PanelViewModel)DataContext).IsLoaded = false;
            Messenger.Default.Unregister(this);
        }
    }
}
