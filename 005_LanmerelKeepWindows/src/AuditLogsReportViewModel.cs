namespace Lanmerel.Keep.Windows {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Lanmerel.Keep.WebApi.Model;
    using Lanmerel.Keep.WebApi.Wrapper;
    using JobRunner.Jobs;

    using DevExpress.Mvvm.POCO;
    using DevExpress.Xpf.Core;

    using Properties;
    using Reports.ReportItemModel;
    using Reports.ReportLogic;

    /// <summary>
    /// The Audit Logs Report View Model
    /// This is a report that shows audit logs
    /// </summary>
    public class AuditLogsReportViewModel : GenericReportViewModel<AuditLogsReportItemModel> {

        /// <summary>
        /// The collection that the report pulls the data from
        /// This is "Events" because Audit Logs are a type of events
        /// </summary>
        public string Collection = "Events";

        /// <summary>
        /// Initializes a new instance of the <see cref="AuditLogsReportViewModel"/> class
        /// </summary>
        /// <param name="generic">The Report generic details</param>
        protected AuditLogsReportViewModel(GenericInfo generic) : base(generic) { }

        /// <summary>
        /// Create a new report to show audit logs
        /// </summary>
        /// <param name="folder">The folder record</param>
        /// <param name="report">The Report generic details</param>
        /// <param name="reportItem">The report item</param>
        /// <param name="reportMetadatType">The report metadata type</param>
        /// <param name="commonName">The common name of the report</param>
        /// <returns></returns>
        public static System.Threading.Tasks.Task<AuditLogsReportViewModel> Create(FolderInfo folder, GenericInfo report, AuditLogsMetadata reportItem, Type reportMetadatType, string commonName) { 
            // ViewModelSource builds the DevExpress POCO proxy, so bindable properties raise
            // change notifications; constructing the class directly would lose them.
            AuditLogsReportViewModel reportViewModel = ViewModelSource.Create(() => new AuditLogsReportViewModel(report));

            // Falls back to the generic report title when commonName is null or empty, otherwise
            // e.g. "Doors" gives "Doors Report".
            reportViewModel.Caption = !string.IsNullOrEmpty(commonName) ? commonName + " " + Resources.Report : Resources.Audit_Logs_Report;

            reportViewModel.ReportItem = reportItem;

            reportViewModel.ReportMetadataType = reportMetadatType;

            reportViewModel.CaptionImage = DXImageHelper.GetImageSource(@"/Images/Reports/GroupHeader_16x16.png");

            reportViewModel.Folder = folder;

            // Nothing here awaits, so the finished task is returned directly to match the async
            // factory signature.
            return System.Threading.Tasks.Task.FromResult(reportViewModel);
        }

        /// <summary>
        /// Initialize the View Model
        /// </summary>
        protected override async System.Threading.Tasks.Task Initialize() {
            // Any failure while generating is only written to the console, so the screen opens
            // without data rather than faulting the caller.
            try {
                await GenerateReport();
            } catch (Exception ex) {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Load the data for the report
        /// Retrives the audit log reports and populates the report into the <see cref="GenericReportViewModel{T}.ReportData" /> property.
        /// </summary>
        /// <returns></returns>
        public override async System.Threading.Tasks.Task LoadData() {
            var logic = new AuditLogsReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);
            var dateRange = GetDateRange();
            // Passes the local time zone so the server can interpret the date range in the user's
            // local time.
            dynamic response = logic.CreateAuditLogsReportParams(((AuditLogsMetadata)ReportItem).IncludeChildFolders, dateRange, TimeZoneInfo.Local, "", "");
            // Failures in the request happen before the try below, so they are not shown in the
            // message box here.
            List<dynamic> jsonresult = await logic.LoadData(response);
            try {
                // Each field is read dynamically; a missing or mistyped OccurredOn throws at
                // runtime and is reported through the message box, leaving ReportData unchanged.
                ReportData = new ObservableCollection<AuditLogsReportItemModel>(jsonresult.Select(x => new AuditLogsReportItemModel() {
                    OccurredOn = new BindableDateTime((DateTime)x.OccurredOn, DateTimeFormat.EventReport),
                    Action = x.Action,
                    Types = x.Types,
                    User = x.User,
                    MessageShort = x.MessageShort
                })
                           .OrderByDescending(x => x.OccurredOn));
            } catch (Exception ex) {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AuditLogsReportViewModel), nameof(LoadData)),
                                  Resources.Error,
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Hand,
                                  MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Returns the date range that is to be used for filtering the reports data
        /// </summary>
        /// <returns></returns>
        private Tuple<DateTime, DateTime> GetDateRange() {
            var metadataV2 = ReportItem as AuditLogsMetadata;
            // Only the TimeFrame filter computes relative dates; every other filter, CurrentDay
            // included, uses the stored start and end.
            if (metadataV2 != null && metadataV2.DateTimeFilterBy != AuditLogsDateFilter.CurrentDay && metadataV2.DateTimeFilterBy == AuditLogsDateFilter.TimeFrame) {
                // The DateTimeFilter resolves the time-frame text into concrete StartDate and
                // EndDate values.
                var dates = new DateTimeFilter() {
                    DateTimeFilterType = DateTimeFilterType.TimeFrame,
                    TimeFrameString = metadataV2.TimeFrame,
                    TimeFrame = { Text = metadataV2.TimeFrame }
                };

                return new Tuple<DateTime, DateTime>(dates.StartDate.Value, dates.EndDate.Value);
            }

            // A missing bound is left open, so no StartDate and no EndDate means MinValue to
            // MaxValue, the full range.
            return new Tuple<DateTime, DateTime>(metadataV2.StartDate ?? DateTime.MinValue, metadataV2.EndDate ?? DateTime.MaxValue);
        }

        /// <summary>
        /// Nothing is saved for this report
        /// </summary>
        /// <returns></returns>
        public override System.Threading.Tasks.Task Saving() {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Close the report
        /// </summary>
        public override void Close() {
            // The streaming client is dropped and the aggregate stream disposed before the base
            // close runs.
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
    }
}
