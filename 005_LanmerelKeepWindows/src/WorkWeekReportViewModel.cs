/*
 * Builds and runs a work-week report view. Create makes the instance and fills its caption,
 * metadata, image and folder. Initialize resolves the metadata's filter keys into Filters before
 * generating the report. LoadData passes Filters, the reader lists, a seven-day range, the time
 * adjustment and the unpaid lunch minutes to WorkWeekReportLogic, then maps the dynamic rows it
 * returns to sorted item models. Close releases the streaming client and the aggregate stream.
 */
using DevExpress.Docs;
using DevExpress.Mvvm.POCO;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows 
{
    public class WorkWeekReportViewModel : GenericReportViewModel<WorkWeekReportItemModel>
    {
        public string[] Filters { get; set; }
        /// <summary>
        /// Collection name handed to WorkWeekReportLogic on each LoadData call.
        /// </summary>
        public string Collection = "Events";
        /// <summary>
        /// Protected, so callers go through Create, which builds the instance with ViewModelSource.
        /// </summary>
        protected WorkWeekReportViewModel(GenericInfo generic) : base(generic)
        {
        }


        public static Task<WorkWeekReportViewModel> Create(FolderInfo folder, GenericInfo report, JobRunner.Jobs.WorkWeekMetadata reportItem, Type reportMetadatType, string commonName)
        {
            var viewModel = ViewModelSource.Create(() => new WorkWeekReportViewModel(report));
            // A common name of "Lobby" gives "Lobby " plus the Report resource; a null or empty
            // name uses the advanced work-week report resource.
            viewModel.Caption = !string.IsNullOrEmpty(commonName) ? commonName + " " + Properties.Resources.Report : Properties.Resources.Advanced_work_week_report;
            viewModel.ReportItem = reportItem;
            viewModel.ReportMetadataType = reportMetadatType;
            viewModel.CaptionImage = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            viewModel.Folder = folder;
            // Nothing here awaits, so the finished view model is wrapped in a completed task.
            return Task.FromResult(viewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                // Filters must be resolved first, since LoadData reads them when building the
                // report parameters.
                await LoadFilters();
                await GenerateReport();
            }
            catch (Exception ex)
            { 
                // The exception is logged and shown but not rethrown, so a failed load leaves the
                // view open.
                Console.WriteLine(ex); 
                GlobalContext.DisplayError(nameof(WorkWeekReportViewModel), nameof(Initialize), ex);
            }
        }

        public override async Task LoadData()
        {
            var reportItem = (JobRunner.Jobs.WorkWeekMetadata)ReportItem;
            // A separate Client is built from the global client's base address and token for this
            // report run.
            var workWeekReportLogic = new WorkWeekReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);
            // Only the access-granted event keys that exist are kept; if neither is set the array
            // is empty.
            var accessEventKeys = new[] { GlobalContext.IntegrationServiceAccessGranted?.Key, GlobalContext.AccessGrantedEventType?.Key }.Where(x => x != null).ToArray();
            // With a ReportDate D the range is D to D+6. Without one it runs from the Sunday that
            // StartOfWeek gives for today to six days later. The two trailing empty strings fill
            // the last parameters.
            var workWeekReportPerams = workWeekReportLogic.CreateWorkWeekReportPerams(reportItem.HidePersonalInfo, reportItem.IncludeChildFolders, Filters, reportItem.InReaders, reportItem.OutReaders, accessEventKeys, new Tuple<DateTime, DateTime>(reportItem.ReportDate ?? ObjectPersistence.StartOfWeek(DateTime.Today, DayOfWeek.Sunday), reportItem.ReportDate?.AddDays(6) ?? ObjectPersistence.StartOfWeek(DateTime.Today, DayOfWeek.Sunday).AddDays(6)), GlobalContext.ConvertScheduledReporting(reportItem.TimeAdjustment),  reportItem.UnpaidLunchMinues, String.Empty, String.Empty);
            List<dynamic> reportData = await workWeekReportLogic.LoadData(workWeekReportPerams, true);
            Console.WriteLine(reportData);
            try
            {
                // Date is stored as a short date string and parsed back for sorting. Rows are then
                // ordered by adjusted clock-in and adjusted clock-out. A row missing a member or
                // failing a cast throws into the catch below.
                ReportData = new System.Collections.ObjectModel.ObservableCollection<WorkWeekReportItemModel>(reportData.Select(x => {


                    return new WorkWeekReportItemModel
                    {
                        CommonName = x.CommonName,
                        WorkEmail = x.WorkEmail,
                        WorkPhone = x.WorkPhone,
                        ClockIn = x.InTime,
                        ClockOut = x.OutTime,
                        ClockInAdjusted = x.InTimeAdjusted,
                        ClockOutAdjusted = x.OutTimeAdjusted,
                        Date = ((DateTime)x.date).ToShortDateString(),
                        UnpaidLunch = ((int)x.unpaid).ToString(),
                        Total = x.Total,
                        TimeZone = x.ControllerTimeZone
                    };

                }).OrderBy(d => DateTime.Parse(d.Date).Date).ThenBy(e => e.ClockInAdjusted).ThenBy(f => f.ClockOutAdjusted));
            }
            catch (Exception ex)
            {
                // On a mapping failure the error is shown in a message box and ReportData keeps
                // its previous value.
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(WorkWeekReportViewModel), nameof(LoadData)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);

            }
        }


        public async Task LoadFilters()
        {
            var reportItem = (JobRunner.Jobs.WorkWeekMetadata)ReportItem;
            // Site and group keys are turned into person filters, and access level and badge type
            // keys into the keys of their people; person keys are used as they are.
            if (reportItem.FilterBy == JobRunner.Jobs.WorkWeekFilters.Sites || reportItem.FilterBy  == JobRunner.Jobs.WorkWeekFilters.Groups)
            {
                // The keys are resolved to full objects so the site or group conversion gets
                // complete associations.
                var associations = (await GlobalContext.Client.GetByIdsAsync(reportItem.FilterByKeys)).Select(x => new AssociationViewModel(x, true)); ;
                var filters = await GlobalContext.ConvertPersonFilters(reportItem.FilterBy == JobRunner.Jobs.WorkWeekFilters.Sites ? PeopleFilterType.Site : PeopleFilterType.Group, associations, Folder);
                Filters = filters;
            } 
            else if (reportItem.FilterBy == JobRunner.Jobs.WorkWeekFilters.AccessLevels || reportItem.FilterBy == JobRunner.Jobs.WorkWeekFilters.BadgeTypes)
            {
                // Here each key is wrapped in an association that carries only its Key; null keys
                // become an empty list.
                Filters = await GlobalContext.ConvertPersonFilters(reportItem.FilterBy == JobRunner.Jobs.WorkWeekFilters.AccessLevels ? PeopleFilterType.AccessLevels : PeopleFilterType.BadgeType,
                    (reportItem.FilterByKeys ?? Array.Empty<string>()).Select(x => new AssociationViewModel { Key = x }), Folder);
            }
            else
            {
                // Person keys pass through unchanged; null becomes an empty array.
                Filters = reportItem.FilterByKeys ?? Array.Empty<string>();
            }
        }

        /// <summary>
        /// The report has nothing to save.
        /// </summary>
        public override Task Saving() => Task.CompletedTask;

        public override void Close()
        {
            // The streaming client is dropped and the aggregate stream disposed before the base
            // close runs.
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
    }
}
