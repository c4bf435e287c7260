/*
 * Builds an event history report for a folder and shows its rows in a report view. The static
 * Create factory makes the view model through the DevExpress POCO source and copies the caption,
 * metadata and folder onto it. Initialize first turns the metadata's filter keys into the Filters
 * strings and then generates the report. LoadData sends those Filters with a date range taken from
 * the same metadata, so Filters must be set before it runs. Errors in either stage are shown to
 * the user rather than rethrown.
 */
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Reports.ReportLogic;
using Reports.ReportItemModel;
using Lanmerel.Keep.JobRunner.Jobs;
using System.Linq;
using DevExpress.Xpf.Core;
using System.Windows;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.Windows.Properties;
using DevExpress.Xpf.Docking;

namespace Lanmerel.Keep.Windows
{
    public class EventHistoryReportViewModel : GenericReportViewModel<EventHistoryReportItemModel>
    {
        /// <summary>
        /// Protected so that instances are made by Create, where ViewModelSource builds a runtime
        /// subclass of this type.
        /// </summary>
        protected EventHistoryReportViewModel(GenericInfo generic) : base(generic) { }
        public string[] Filters { get; set; }

        /// <summary>
        /// Collection name handed to EventHistoryLogic on every LoadData call.
        /// </summary>
        public string Collection = "Events";


        public static Task<EventHistoryReportViewModel> Create(FolderInfo folder, GenericInfo report, EventHistoryMetadata reportItem, Type reportMetadatType, string commonName)
        {
            var vm = ViewModelSource.Create(() => new EventHistoryReportViewModel(report));

            // A commonName of "Lobby" gives "Lobby " followed by Resources.Report, while a null or
            // empty commonName falls back to Resources.Event_History_Report.
            vm.Caption = !string.IsNullOrEmpty(commonName) ? commonName + " " + Resources.Report : Resources.Event_History_Report;
            vm.ReportItem = reportItem;
            vm.ReportMetadataType = reportMetadatType;
            vm.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            vm.Folder = folder;

            // No asynchronous work happens here, so an already completed task is returned.
            return Task.FromResult(vm);
        }



        protected override async Task Initialize()
        {
            try
            {
                // Filters has to be filled first because the report request built in LoadData
                // reads it.
                await LoadFilters();
                await GenerateReport();
            }
            catch (Exception ex) { Console.WriteLine(ex); GlobalContext.DisplayError(nameof(EventHistoryReportViewModel), nameof(Initialize), ex); }
        }

        public override async Task LoadData()
        {
            // A fresh Client is built from the global base address and token on every load.
            var reportLogic = new EventHistoryLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);
            var dateRange = GetDateRange();
            // The local time zone is passed along with the range so the logic can interpret the
            // dates in the user's zone.
            var data = reportLogic.CreateEventHistoryReportPerams(((EventHistoryMetadata)ReportItem).HidePersonalInfo, ((EventHistoryMetadata)ReportItem).IncludeChildFolders, Filters, dateRange, TimeZoneInfo.Local);
            List<object> reportData = await reportLogic.LoadData(data);
            Console.WriteLine(reportData);

            try
            {
                // The rows are dynamic, so a missing member or a null OccurredOn only fails at
                // runtime. The collection constructor enumerates the lazy Select inside this try
                // block, so such failures are caught here and ReportData is not replaced.
                ReportData = new ObservableCollection<EventHistoryReportItemModel>(reportData.Select((dynamic x) => new EventHistoryReportItemModel()
                {
                    Priority = x.Priority,
                    Acknowledgement = x.Acknowledgement,
                    Controller = x.Controller,
                    MessageShort = x.MessageShort,
                    Person = x.Person,
                    WorkPhone = x.WorkPhone,
                    WorkEmail = x.WorkEmail,
                    OccurredOn = new BindableDateTime((DateTime)x.OccurredOn, DateTimeFormat.EventReport),
                    Card = x.card,
                    Reader = x.Reader,
                    Tags = x.Tags,
                }));
            }
            catch (Exception e)
            {
                // The exception is reported in a message box and not rethrown, so the view stays
                // open.
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(EventHistoryReportViewModel), nameof(LoadData)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }


        }

        private Tuple<DateTime, DateTime> GetDateRange()
        {
            var report = ReportItem as EventHistoryMetadata;
            // The condition holds only for TimeFrame. In that case DateTimeFilter works out the
            // start and end from the time-frame text, and both values are expected to be set.
            if (report != null && report.DateTimeFilterBy != EventHistoryDateFilter.None && report.DateTimeFilterBy == EventHistoryDateFilter.TimeFrame)
            {
                var timeFrame = new DateTimeFilter() { DateTimeFilterType = DateTimeFilterType.TimeFrame, TimeFrameString = report.TimeFrame };
                timeFrame.TimeFrame.Text = report.TimeFrame;
                return new Tuple<DateTime, DateTime>(timeFrame.StartDate!.Value, timeFrame.EndDate!.Value);
            }
            // Without a time frame, a missing start becomes DateTime.MinValue and a missing end
            // becomes DateTime.MaxValue, which leaves that side of the range open.
            return new Tuple<DateTime, DateTime>(((EventHistoryMetadata)ReportItem).StartDate == null ? DateTime.MinValue : ((DateTime)((EventHistoryMetadata)ReportItem).StartDate), ((EventHistoryMetadata)ReportItem).EndDate == null ? DateTime.MaxValue : ((DateTime)((EventHistoryMetadata)ReportItem).EndDate));
        }

        public async Task LoadFilters()
        {
            // People and group keys are resolved on the server and converted into filter strings.
            // Access level and badge type keys become the keys of their people (none for null).
            if (((EventHistoryMetadata)ReportItem).FilterBy == EventHistoryFilters.People ||
               ((EventHistoryMetadata)ReportItem).FilterBy == EventHistoryFilters.Group)
            {
                // Each key is fetched from the server and wrapped as an association before being
                // converted.
                var associations = (await GlobalContext.Client.GetByIdsAsync(((EventHistoryMetadata)ReportItem).FilterByKeys)).Select(x => new AssociationViewModel(x, true));
                var filter = await GlobalContext.ConvertPersonFilters(((EventHistoryMetadata)ReportItem).FilterBy == EventHistoryFilters.Group ? PeopleFilterType.Group : PeopleFilterType.Individual, associations, Folder);
                Filters = filter;
            }
            else Filters = await GlobalContext.ConvertPersonFilters(((EventHistoryMetadata)ReportItem).FilterBy == EventHistoryFilters.AccessLevels ? PeopleFilterType.AccessLevels : PeopleFilterType.BadgeType,
                (((EventHistoryMetadata)ReportItem).FilterByKeys ?? Array.Empty<string>()).Select(x => new AssociationViewModel { Key = x }), Folder);
        }


        /// <summary>
        /// This report has nothing to persist, so saving completes at once.
        /// </summary>
        public override Task Saving()
        {
            return Task.CompletedTask;
        }

        public override void Close()
        {
            // The streaming client is dropped and any aggregate stream is disposed before the base
            // close runs.
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
    }

}
