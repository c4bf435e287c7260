using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using DevExpress.Mvvm;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.RichEdit;
using DevExpress.XtraPrinting;
using Reports.ReportItemModel;
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AssignedCardsReportView.xaml
    /// </summary>
    public partial class AssignedCardsReportView : UserControl
    {
        public AssignedCardsReportView()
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
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    GlobalContext.PrintReport((PanelViewModel)DataContext, x.ItemKey, ((AssignedCardsReportViewModel)DataContext).Caption, (DevExpress.Xpf.Grid.TableView)GridControl.View);
            });

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Export, async x =>
            {
                try
                {
                    if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    {
                        AssignedCardsReportViewModel report = (AssignedCardsReportViewModel)DataContext;
                        GlobalContext.LoadedExport<AllAssignedCardsReportItemModel>((report.CommonName == null ? Properties.Resources.Inputs_List_Report : report.CommonName), null, GridControl, new ReadOnlyObservableCollection<AllAssignedCardsReportItemModel>(report.ReportData));
                        await System.Threading.Tasks.Task.CompletedTask;
                    }
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, "AssignedCardsReportView", "Export");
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
