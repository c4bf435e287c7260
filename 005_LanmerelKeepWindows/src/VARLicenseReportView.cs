/*
 * Hosts a grid-based report panel that asks its panel view model to load once the control is
 * loaded, and answers print and export requests sent through the DevExpress messenger.
 * Subscriptions belong to this control and are filtered by the panel's Key, so only the matching
 * panel acts. The DataContext must be both a PanelViewModel and a VARLicenseReportViewModel for
 * the casts to succeed.
 */
using CsvHelper;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The VARLicenseReportView class represents a view for the VAR Licenses Report.
    /// It is a user control that displays and manages information about VAR licenses.
    /// </summary>
    public partial class VARLicenseReportView : UserControl
    {
        public VARLicenseReportView()
        {
            InitializeComponent();
            RegisterMessages();

            Loaded += async (sender, e) =>
            {
                // Registering again on Loaded restores the subscriptions that LocalUnloaded
                // removed, for example when a panel is unloaded and later shown again.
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
            // Unregistering first keeps repeated calls from stacking duplicate handlers, which
            // would otherwise print or export once per registration.
            Messenger.Default.Unregister(this);

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Print, (x) =>
            {
                // Print and export messages reach every subscribed view, so comparing ItemKey with
                // this panel's Key limits the action to the requesting panel.
                if (x.ItemKey == ((PanelViewModel)this.DataContext).Key)
                    GlobalContext.PrintReport((PanelViewModel)this.DataContext, x.ItemKey, ((VARLicenseReportViewModel)this.DataContext).Caption, (TableView)this.GridControl.View);
            });

            Messenger.Default.Register<RefreshRequired>(this, Tokens.Export, async (x) =>
            {
                try
                {
                    if (x.ItemKey == ((PanelViewModel)this.DataContext).Key)
                    {
                        VARLicenseReportViewModel viewModel = (VARLicenseReportViewModel)DataContext;
                        // The resource report name is used when CommonName is null.
                        GlobalContext.LoadedExport(
                                viewModel.CommonName ?? Properties.Resources.VAR_License_Report,
                                null,
                                GridControl,
                                new ReadOnlyObservableCollection<Reports.ReportItemModel.VARLicenseReportItemModel>(viewModel.ReportData));
                        await Task.CompletedTask;
                    }
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, nameof(VARLicenseReportView), nameof(Tokens.Export));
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
