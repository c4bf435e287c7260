using DevExpress.Mvvm;
using DevExpress.Mvvm.ModuleInjection;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.JobRunner.Jobs;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using Lanmerel.Keep.WebApi.EventSubscriberWrapper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Composition = DevExpress.Mvvm.POCO.ViewModelSource;
using WpfImage = System.Windows.Controls.Image;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// View model for the Time and Attendance Report
    /// </summary>
    public class TimeAttendenceReportViewModel : GenericReportViewModel<TimeAttendenceReportItemModel>
    {
        public new Keep.JobRunner.Jobs.TimeAndAttendanceMetadata ReportItem { get => (Keep.JobRunner.Jobs.TimeAndAttendanceMetadata)base.ReportItem; set => base.ReportItem = value; }

        public string[] Filters { get; set; }
        public string Collection = "Events";
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        protected TimeAttendenceReportViewModel(GenericInfo generic) : base(generic) { }

        /// <summary>
        /// Creates the view model and sets its properties.  This way all constructors may rely on any
        /// properties on the instance having a value.  DevExpress assumes the constructor is for them, so we must create
        /// one in the private scope to ensure they must use our factory method to use it.
        /// </summary>
        /// <returns>Instance of the report view model</returns>
        public static Task<TimeAttendenceReportViewModel> Create(FolderInfo folder, GenericInfo report, Keep.JobRunner.Jobs.TimeAndAttendanceMetadata reportItem, Type reportMetadatType, string commonName)
        {
            // Built through the DevExpress POCO source so the generated subclass supplies property
            // change notification; the properties below are set before Initialize reads them.
            var mainViewModel = Composition.Create(() => new TimeAttendenceReportViewModel(report));
            // With a common name the caption reads as that name followed by the report word;
            // otherwise the generic report title is used.
            mainViewModel.Caption = !string.IsNullOrEmpty(commonName) ? $"{commonName} {Properties.Resources.Report}" : Properties.Resources.Time_and_Attendance_Report;
            mainViewModel.ReportItem = reportItem;
            mainViewModel.ReportMetadataType = reportMetadatType;
            mainViewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            mainViewModel.Folder = folder;
            return Task.FromResult(mainViewModel);
        }
        protected async override Task Initialize()
        {
            try
            {
                // Filters must be built before the report runs, because LoadData reads Filters.
                await LoadFilters();
                await GenerateReport();
            }
            catch (Exception ex) { Console.WriteLine(ex); GlobalContext.DisplayError(nameof(TimeAttendenceReportViewModel), nameof(Initialize), ex); }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Retrieves report data from the server
        /// </summary>
        /// <returns>Task that completes when the report data has been loaded</returns>
        /// <exception cref="Exception">Unable to even make the request</exception>
        public override async Task LoadData()
        {
            var logic = new TimeAttendenceReportLogic(new Client(GlobalContext.Client.BaseAddress,
                GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);
            // Only the access-granted event type keys that are set are sent; null entries are
            // dropped, so the filter array may be empty when neither key is set.
            var filters = new[] { GlobalContext.IntegrationServiceAccessGranted?.Key, GlobalContext.AccessGrantedEventType?.Key }.Where(x => x != null).ToArray();
            // A missing start date widens to DateTime.MinValue and a missing end date to
            // DateTime.MaxValue, so an open-ended range still sends both bounds and never fails on
            // null.
            var results = logic.CreateTimeAndAttendanceReportPerams(ReportItem.HidePersonalInfo, ReportItem.IncludeChildFolders, Filters, ReportItem.InReaders, ReportItem.OutReaders, filters, new Tuple<DateTime, DateTime>(ReportItem.StartDate ?? DateTime.MinValue, ReportItem.EndDate ?? DateTime.MaxValue), "", "");
            List<object> loadData = await logic.LoadData(results, true);
            Console.WriteLine(loadData);

            try
            {
                // Rows come back untyped, so each one is read by member name at run time; a row
                // lacking a member throws here and is reported in the message box instead of
                // leaving a partial grid.
                ReportData =
                    new ObservableCollection<TimeAttendenceReportItemModel>(
                        ((IEnumerable<dynamic>)loadData).Select(x => new TimeAttendenceReportItemModel()
                        {
                            CommonName = x.CommonName,
                            WorkEmail = x.WorkEmail,
                            WorkPhone = x.WorkPhone,
                            Week = x.Week,
                            Friday = x.Friday,
                            Monday = x.Monday,
                            Saturday = x.Saturday,
                            Sunday = x.Sunday,
                            Thursday = x.Thursday,
                            Tuesday = x.Tuesday,
                            Wednesday = x.Wednesday,
                            TimeZone = x.ControllerTimeZone
                        }));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(TimeAttendenceReportViewModel),
                        nameof(LoadData)), Properties.Resources.Error, MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        public async Task LoadFilters()
        {
            // Person and User filters hold entity keys that must be fetched and turned into query
            // filters; access level and badge type keys become the keys of their people.
            if (ReportItem.FilterBy == TimeAndAttendanceFilters.Person || ReportItem.FilterBy == TimeAndAttendanceFilters.User){
                var associationViewModels = (await GlobalContext.Client.GetByIdsAsync(ReportItem.FilterByKeys)).Select(x => new AssociationViewModel(x, true));
                var filter = await GlobalContext.ConvertPersonFilters(ReportItem.FilterBy == TimeAndAttendanceFilters.User ? PeopleFilterType.Users : PeopleFilterType.People, associationViewModels, Folder);
                Filters = filter;
            }
            else
            {

                // Null saved keys select no one, so LoadData always passes a non-null filter list.
                Filters = await GlobalContext.ConvertPersonFilters(ReportItem.FilterBy == TimeAndAttendanceFilters.AccessLevels ? PeopleFilterType.AccessLevels : PeopleFilterType.BadgeType,
                    (ReportItem.FilterByKeys ?? new string[0]).Select(x => new AssociationViewModel { Key = x }), Folder);
            }
        }

        /// <summary>
        /// Save report settings but dont persist
        /// </summary>
        /// <returns>Completed task</returns>
        public override Task Saving()
        {
            // Nothing is persisted; settings stay only in memory for this screen.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ensure the live connection is stopped
        /// </summary>
        public override void Close()
        {
            // The streaming client is released before the aggregate stream is disposed and before
            // base cleanup runs.
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }

        #endregion
    }
}
