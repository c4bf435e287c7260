/*
 * Prints this report panel's grid when a print-token RefreshRequired message carries the panel's
 * key. Messages are registered at construction and again on every load, before the view model's
 * Loaded runs; unloading flags the view model and drops the registration.
 */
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
            RegisterMessages();

            Loaded += async (sender, e) =>
            {
                RegisterMessages();
                await ((PanelViewModel)DataContext).Loaded();
            };

            Unloaded += (sender, e) =>
            {
                LocalUnloaded();
            };
        }

        private void RegisterMessages()
        {
            // Clearing first keeps the registrations made at construction and then on Loaded from
            // stacking and printing twice.
            Messenger.Default.Unregister(this);

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                // Only the panel whose key matches the message prints; other open panels ignore
                // it.
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    var caption = ((ReaderModesReportViewModel)DataContext).Caption ?? "";
                    GlobalContext.PrintTableView((TableView)GridControl.View, caption, true);
                }
            });
        }

        /// <summary>
        /// Unregistering stops an unloaded panel from answering later print requests; reloading
        /// registers again.
        /// </summary>
        public virtual void LocalUnloaded()
        {
            ((PanelViewModel)DataContext).IsLoaded = false;
            Messenger.Default.Unregister(this);
        }
    }
}
