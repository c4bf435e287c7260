/*
 * Code-behind for a report view that prints or exports its grid when a messenger request carries
 * its own panel key. Handlers are registered in the constructor and again on each Loaded, which
 * also runs the view model's async load.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.Windows.Properties;
using Reports.ReportItemModel;

namespace Lanmerel.Keep.Windows
{
    public partial class CardholderTardinessReportView
	{
		public CardholderTardinessReportView()
        {
			InitializeComponent();
			RegisterMessages();
			Loaded += async (sender, e) =>
			{
				RegisterMessages();
				await ((PanelViewModel)DataContext).Loaded();
			};
			Unloaded += (sender, e) => LocalUnloaded();
		}
		private void RegisterMessages()
		{
			// Clearing this view's registrations first keeps the constructor and Loaded calls from
			// stacking duplicate handlers.
			Messenger.Default.Unregister(this);
			Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, x =>
			{
				// Several views can receive the same Print token, so the key check limits printing
				// to the matching panel.
				if(x.ItemKey == ((PanelViewModel)DataContext).Key)
				{
					GlobalContext.PrintReport((PanelViewModel)DataContext, x.ItemKey, ((CardholderTardinessReportViewModel)DataContext).Caption, (TableView)GridControl.View);
				}
			});
			Messenger.Default.Register<RefreshRequired>(this, Tokens.Export, async x =>
			{
				try
				{
					if (x.ItemKey == ((PanelViewModel)DataContext).Key)
					{
						var cvm = (CardholderTardinessReportViewModel)DataContext;

						// A null CommonName falls back to the resource title.
						GlobalContext.LoadedExport(cvm.CommonName ?? Properties.Resources.Cardholder_Tardiness_Report, null, GridControl, new ReadOnlyObservableCollection<CardholderTardinessReportItemModel>(cvm.ReportData));

						await Task.CompletedTask;
					}
				}
				catch (Exception ex)
				{
					// Export errors go to HandleException with the view and action names instead
					// of escaping the async handler.
					ex.HandleException("CardholderTardinessReportView", "Export");

				}
			});
		}
		public virtual void LocalUnloaded()
        {
			((PanelViewModel)DataContext).IsLoaded = false;
			// Drops both messenger registrations so a closed view no longer answers print or
			// export requests; Loaded restores them and re-runs the view model load each time the view is shown.
			Messenger.Default.Unregister(this);
		}
	}
}
