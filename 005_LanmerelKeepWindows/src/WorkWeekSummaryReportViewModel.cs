using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// ViewModel the work week summary report
    /// </summary>
    public class WorkWeekSummaryReportViewModel : GenericReportViewModel<WorkWeekSummaryReportItemModel> {
        /// <summary>
        /// Gets or sets the filter keys used when running the report
        /// </summary>
        public string[] Filters { get; set; }
        
        public String Collection = "Events";

        /// <summary>
        /// Constructor the work week summary report
        /// </summary>
        /// <param name="generic"></param>
        protected WorkWeekSummaryReportViewModel(GenericInfo generic) : base(generic) {
        }

        /// <summary>
        /// Create a new WorkWeekSummaryReportViewModel
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="report"></param>
        /// <param name="reportItem"></param>
        /// <param name="reportMetadatType"></param>
        /// <returns></returns>
        public static Task<WorkWeekSummaryReportViewModel> Create(FolderInfo folder, GenericInfo report, WorkWeekSummaryMetadata reportItem, Type reportMetadatType, String commonName) {
            var viewModel = ViewModelSource.Create(() => new WorkWeekSummaryReportViewModel(report));
            // A common name, when given, replaces the default report title in the caption.
            viewModel.Caption = !String.IsNullOrEmpty(commonName) ? commonName + " " + Properties.Resources.Report : Properties.Resources.Work_Week_Summary_Report;
            viewModel.ReportItem = reportItem;
            viewModel.ReportMetadataType = reportMetadatType;

            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Initialize the view.  Load in the filters and starts the report run
        /// </summary>
        /// <returns></returns>
        protected override async Task Initialize() {
            try {
                // Filters must be resolved before the report runs, since LoadData reads Filters
                // when building its parameters.
                await LoadFilters();
                await GenerateReport();
            } catch (Exception ex) {
                // Any failure in filter loading or report generation is logged and shown in a
                // message box.
                Console.WriteLine(ex);
                GlobalContext.DisplayError("WorkWeekSummaryReportViewModel", "Initialize", ex);
            }

        }

        /// <summary>
        /// Load the data for the selected report type and parameters
        /// </summary>
        /// <returns></returns>
        public override async Task LoadData() {
            var loadData = new WorkWeekReportSummaryLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), this.Collection, Folder);
            var itemNames = new[] { GlobalContext.IntegrationServiceAccessGranted?.Key, GlobalContext.AccessGrantedEventType?.Key }.Where(x => x != null).ToArray();
            // Only event types whose keys are set on the global context are requested; a missing
            // type is dropped instead of passing a null key, so the list can be empty.
            var reportParams = loadData.CreateWorkWeekSummaryReportPerams(((WorkWeekSummaryMetadata)ReportItem).HidePersonalInfo,
                    ((WorkWeekSummaryMetadata)ReportItem).IncludeChildFolders, Filters, ((WorkWeekSummaryMetadata)ReportItem).InReaders, ((WorkWeekSummaryMetadata)ReportItem).OutReaders, itemNames, new Tuple<DateTime,DateTime>(((WorkWeekSummaryMetadata)ReportItem).ReportDate??ObjectPersistence.StartOfWeek(DateTime.Today, DayOfWeek.Sunday), (((WorkWeekSummaryMetadata)ReportItem).ReportDate ?? ObjectPersistence.StartOfWeek(DateTime.Today, DayOfWeek.Sunday)).AddDays(6)), "", "");
            
            // Errors from the load itself are not caught here; when called from Initialize they
            // are logged and shown to the user there.
            List<object> result = await loadData.LoadData(reportParams,true);
            Console.WriteLine(result);
            try
            {
                // Each row is read dynamically, so a missing or mistyped member throws at runtime
                // and is caught below; no partial ReportData is assigned in that case.
                ReportData = new ObservableCollection<WorkWeekSummaryReportItemModel>(result.Select((dynamic x) => new WorkWeekSummaryReportItemModel()
                {
                    CommonName = x.CommonName, WorkEmail = x.WorkEmail, WorkPhone = x.WorkPhone, Friday = x.Friday, FridayTotal=x.FridayTotal, Monday = x.Monday,
                    MondayTotal = x.MondayTotal, Tuesday = x.Tuesday, TuesdayTotal = x.TuesdayTotal, Wednesday = x.Wednesday, WednesdayTotal = x.WednesdayTotal,
                    Saturday=x.Saturday, SaturdayTotal=x.SaturdayTotal, Thursday=x.Thursday, ThursdayTotal=x.ThursdayTotal, Sunday=x.Sunday, SundayTotal=x.SundayTotal, TimeZone = x.ControllerTimeZone
                }));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "WorkWeekSummaryReportViewModel", "LoadData"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public async Task LoadFilters() {
            // Users and user-group filters hold object keys that must be fetched and expanded into
            // person filters for the folder; access level and badge type keys become the keys of
            // their people, and person keys pass through unchanged.
            if ((ReportItem as WorkWeekSummaryMetadata).FilterBy == WorkWeekSummaryFilters.UserGroups || (ReportItem as WorkWeekSummaryMetadata).FilterBy == WorkWeekSummaryFilters.Users) {
                var filters = (await GlobalContext.Client.GetByIdsAsync((ReportItem as WorkWeekSummaryMetadata).FilterByKeys)).Select(x => new AssociationViewModel(x, true));
                var collections = await GlobalContext.ConvertPersonFilters((ReportItem as WorkWeekSummaryMetadata).FilterBy == WorkWeekSummaryFilters.Users ? PeopleFilterType.Users : PeopleFilterType.UserGroups, filters, Folder);
                Filters = collections;
            } else if ((ReportItem as WorkWeekSummaryMetadata).FilterBy == WorkWeekSummaryFilters.AccessLevels || (ReportItem as WorkWeekSummaryMetadata).FilterBy == WorkWeekSummaryFilters.BadgeTypes) {
                Filters = await GlobalContext.ConvertPersonFilters((ReportItem as WorkWeekSummaryMetadata).FilterBy == WorkWeekSummaryFilters.AccessLevels ? PeopleFilterType.AccessLevels : PeopleFilterType.BadgeType,
                    ((ReportItem as WorkWeekSummaryMetadata).FilterByKeys ?? new string[] { }).Select(x => new AssociationViewModel { Key = x }), Folder);
            } else {
                // A null key list becomes an empty array so the report parameters never receive
                // null filters.
                Filters = (ReportItem as WorkWeekSummaryMetadata).FilterByKeys??new string[]{};
            }
        }

        /// <summary>
        /// Save state override.  This function is a noop.
        /// </summary>
        /// <returns></returns>
        public override Task Saving() {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Close override that ensures viewmodel is closed
        /// </summary>
        public override void Close() {
            // The streaming client is released and the aggregate stream disposed before the base
            // close runs; the stream may be null if never started.
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
    }
}
