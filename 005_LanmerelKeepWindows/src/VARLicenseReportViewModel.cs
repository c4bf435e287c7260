/*
 * Builds the view model behind a VAR license report. Create constructs it through the DevExpress
 * POCO ViewModelSource and sets its report item, caption, icon and folder. LoadData opens a fresh
 * API client from the global context, asks the report logic for rows in the folder and joins them
 * when there are any. It then maps each dynamic row onto a typed item for ReportData. Close drops
 * the streaming client and disposes the aggregate stream before the base close.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class VARLicenseReportViewModel : GenericReportViewModel<Reports.ReportItemModel.VARLicenseReportItemModel>
    {
        /// <summary>
        /// Collection name handed to the report logic on every load.
        /// </summary>
        public string Collection = "KeepObjects";
        /// <summary>
        /// Protected because instances come from ViewModelSource.Create, which builds a proxy
        /// subclass.
        /// </summary>
        protected VARLicenseReportViewModel(GenericInfo generic) : base(generic)
        {
        }

        public static Task<VARLicenseReportViewModel> Create(FolderInfo folder, GenericInfo report, LocalMetadata reportItem, string commonName)
        {
            VARLicenseReportViewModel vm = ViewModelSource.Create(() => new VARLicenseReportViewModel(report));

            vm.ReportItem = reportItem;
            // A non-empty commonName such as "North" gives "North " plus the Report resource; null
            // or empty falls back to the VAR_License_Report resource.
            vm.Caption = !string.IsNullOrEmpty(commonName) ? commonName + " " + Properties.Resources.Report : Properties.Resources.VAR_License_Report;
            vm.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            vm.Folder = folder;

            return Task.FromResult(vm);
        }

        protected async override Task Initialize()
        {
            // Report generation errors are only written to the console, so Initialize never
            // throws.
            try
            {
                await GenerateReport();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public async override Task LoadData()
        {
            // A new client is built on each load from the current base address and token.
            var reportLogic = new global::Reports.ReportLogic.VARLicenseReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, userAgent: GlobalContext.USER_AGENT), this.Collection, this.Folder);
            // ReportItem must be a LocalMetadata, as Create sets it; another type throws an
            // InvalidCastException here.
            dynamic reportParms = reportLogic.CreateVARLicenseReportParams(((LocalMetadata)this.ReportItem).IncludeChildFolders, false);

            List<dynamic> reportData = await reportLogic.LoadData(reportParms);

            List<dynamic> result = new List<dynamic>();

            // With no rows, JoinData is skipped and ReportData ends up empty.
            if (reportData.Any())
                result = await reportLogic.JoinData(reportData);

            // Only the mapping is guarded; failures in loading or joining propagate to the caller.
            try
            {
                // Members are bound at runtime, so a row lacking one of these properties throws
                // and is reported below.
                this.ReportData = new ObservableCollection<Reports.ReportItemModel.VARLicenseReportItemModel>(
                    result.Select(x => new Reports.ReportItemModel.VARLicenseReportItemModel()
                    {
                        InstanceName = x.InstanceName,
                        InstanceType = x.InstanceType,
                        HostedReader = x.HostedReader,
                        IsonasReader = x.IsonasReader,
                        SafrReader = x.SafrReader,
                        HostedCamera = x.HostedCamera,
                        HostedBoschPanel = x.HostedBoschPanel,
                        HostedStation = x.HostedStation,
                        HostedSharedInstance = x.HostedSharedInstance,
                        HostedOtisDD = x.HostedOtisDD,
                        HostedKruppDD = x.HostedKruppDD,
                        HostedKoneDD = x.HostedKoneDD,
                        HostedMitsubishiDD = x.HostedMitsubishiDD,
                        CustomForms = x.CustomForms,
                        BadgePrinting = x.BadgePrinting,
                        LDAPIntegration = x.LDAPIntegration,
                        SchindlerIntegration = x.SchindlerIntegration,
                        VisitorManagement = x.VisitorManagement,
                        SSOHI = x.SSOHI,
                        ORIGO = x.ORIGO,
                        ALERTV3 = x.ALERTV3,
                        ALERT1KV3 = x.ALERT1KV3,
                        DataRetention = x.DataRetention
                    })
                );


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "VARLicenseReportViewModel", "LoadData"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Nothing in this report is saved.
        /// </summary>
        public override Task Saving()
        {
            return Task.CompletedTask;
        }

        public override void Close()
        {
            this.StreamingClient = null;
            // The stream may be null, hence the conditional dispose.
            this.AggStream?.Dispose();
            base.Close();
        }
    }
}
