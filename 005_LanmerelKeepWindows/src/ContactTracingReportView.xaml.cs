using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.Windows;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for ContactTracingReportView.xaml
    /// </summary>
    public partial class ContactTracingReportView : UserControl
    {
        public ContactTracingReportView()
        {
            InitializeComponent();
            RegisterMessages();

            Loaded += async (s, e) =>
            {
                RegisterMessages();
                await ((PanelViewModel)DataContext).Loaded();
            };

            Unloaded += (s, e) =>
            {
                LocalUnloaded();
            };
        }

        private void RegisterMessages()
        {
            Messenger.Default.Unregister(this);

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    GlobalContext.PrintReport((PanelViewModel)DataContext,
                    x.ItemKey,
                    ((ContactTracingReportViewModel)DataContext).Caption,
                    (TableView)GridControl.View);
            });

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Export, async x =>
            {

                try
                {
                    if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    {
                        var vm = (ContactTracingReportViewModel)DataContext;

                        GlobalContext.LoadedExport(vm.CommonName ?? Properties.Resources.Contact_Tracing_Report,
                            null,
                            GridControl,
                             new ReadOnlyObservableCollection<Reports.ReportItemModel.ContactTracingReportItemModel>(vm.ReportData));

                        await Task.CompletedTask;
                    }
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, nameof(ContactTracingReportView), "Export");
                }

            });
        }

        public virtual void LocalUnloaded()
        {
            ((PanelViewModel)DataContext).IsLoaded = false;
            Messenger.Default.Unregister(this);
        }

        private void GridControl_AutoGeneratingColumn(object sender, DevExpress.Xpf.Grid.AutoGeneratingColumnEventArgs e)
        {
            if (e.Column.Header.ToString() == "Target Interaction")
            {
                e.Column.CellDisplayTemplate = (DataTemplate)Resources["TargetInteraction"];
                e.Column.AllowSorting = DevExpress.Utils.DefaultBoolean.True;

            }
            else if (e.Column.Header.ToString() == "Contact Interaction")
            {
                e.Column.CellDisplayTemplate = (DataTemplate)Resources["ContactInteraction"];
                e.Column.AllowSorting = DevExpress.Utils.DefaultBoolean.True;
            }
        }
    }
}
