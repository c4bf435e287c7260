using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.WebApi.Model;
using Reports.ReportItemModel;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class ReaderReportView : UserControl
    {
        public ReaderReportView()
        {
            InitializeComponent();
            RegisterMessages();

            Loaded += async (sender, e) => { RegisterMessages(); await ((PanelViewModel)DataContext).Loaded(); };
            Unloaded += (sender, e) => LocalUnloaded();
        }

        private void RegisterMessages()
        {
            Messenger.Default.Unregister(this);

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                if (x.ItemKey == ((PanelViewModel)this.DataContext).Key)
                {
                    GlobalContext.PrintReport((PanelViewModel)this.DataContext, x.ItemKey, ((ReaderReportViewModel)this.DataContext).Caption, (TableView) GridControl.View);
                }

            });

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Export, async x =>
            {
                try
                {
                    if (x.ItemKey == ((PanelViewModel)this.DataContext).Key)
                    {
                        var vm = (ReaderReportViewModel)this.DataContext;

                        GlobalContext.LoadedExport(vm.CommonName ?? Properties.Resources.Inputs_List_Report, null, GridControl, new ReadOnlyObservableCollection<ReaderReportItemModel>(vm.ReportData));

                        await Task.CompletedTask;
                    }
                } 
                catch (Exception e)
                {
                    GlobalContext.HandleException(e, nameof(ReaderReportView), "Export");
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
