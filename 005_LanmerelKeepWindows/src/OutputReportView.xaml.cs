using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for OutputReportView.xaml
    /// </summary>
    public partial class OutputReportView : UserControl
    {
        public OutputReportView()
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
            Messenger.Default.Unregister(this);

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                {
                    GlobalContext.PrintReport((PanelViewModel)DataContext, x.ItemKey, ((OutputReportViewModel)DataContext).Caption, (TableView)GridControl.View);
                }
            });

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Export, async x =>
            {
                try
                {
                    if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    {
                        var report = (OutputReportViewModel)DataContext;
                        GlobalContext.LoadedExport(report.CommonName ?? Properties.Resources.Inputs_List_Report, null, GridControl, new ReadOnlyObservableCollection<Reports.ReportItemModel.OutputReportItemModel>(report.ReportData));
                        await Task.CompletedTask;
                    }
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, "OutputReportView", "Export");
                }
            });
        }

        public virtual void LocalUnloaded()
        {
            ((PanelViewModel)DataContext).IsLoaded = false;
            Messenger.Default.Unregister(this);
        }
    }
}
