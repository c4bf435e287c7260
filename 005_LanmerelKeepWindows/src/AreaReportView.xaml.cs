/*
 * Hosts the area report grid and routes print and export messenger requests to it. Each request is
 * acted on only when its ItemKey matches the data context's Key. Handlers are registered in the
 * constructor and again on every Loaded, and unloading marks the view model not loaded and drops
 * all registrations, so a reloaded view resumes listening.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Lanmerel.Keep.Windows.Properties;
using Reports.ReportItemModel;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class AreaReportView : UserControl
    {
        public AreaReportView()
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
            // Clearing earlier registrations first keeps the constructor call and later Loaded
            // calls from stacking duplicate handlers.
            Messenger.Default.Unregister(this);

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
            {
                // The caption cast requires the DataContext to be an AreaReportViewModel, and the
                // grid's view must be a TableView.
                if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    GlobalContext.PrintReport((PanelViewModel)DataContext, x.ItemKey, ((AreaReportViewModel)DataContext).Caption, (TableView)GridControl.View);
            });

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Export, async x =>
            {
                try
                {
                    if (x.ItemKey == ((PanelViewModel)DataContext).Key)
                    {
                        AreaReportViewModel viewModel = (AreaReportViewModel)DataContext;
                        // Exports the rows already loaded in the grid, wrapped read-only, named by
                        // CommonName or the default title.
                        GlobalContext.LoadedExport(viewModel.CommonName ?? Properties.Resources.Area_Report, null, GridControl, new ReadOnlyObservableCollection<AreaReportItemModel>(viewModel.ReportData));
                        await Task.CompletedTask;
                    }
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, "AreaReportView", "Export");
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
