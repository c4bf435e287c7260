using DevExpress.Mvvm;
using Reports.ReportItemModel;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for InputReportView.xaml
    /// </summary>
    public partial class InputReportView : UserControl
    {
        public InputReportView()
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
                if (x.ItemKey == ((PanelViewModel)DataContext).Key) GlobalContext.PrintReport((PanelViewModel)DataContext, x.ItemKey, ((InputReportViewModel)DataContext).Caption, (DevExpress.Xpf.Grid.TableView)GridControl.View);
            });
            Messenger.Default.Register<RefreshRequired>(this, Tokens.Export, async x =>
            {
                try
                {
                    if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    {
                        var vm = ((InputReportViewModel)DataContext);
                        GlobalContext.LoadedExport<InputReportItemModel>(vm.CommonName ?? Properties.Resources.Inputs_List_Report, null, GridControl, new ReadOnlyObservableCollection<InputReportItemModel>(vm.ReportData));
                        await Task.CompletedTask;
                    }
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, nameof(InputReportView), "Export");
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
