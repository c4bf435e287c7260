/*
 * Builds and fills a cardholder attendance report from stored report settings. Create sets up a
 * generated view model, Initialize turns the saved filter keys into the Filters array with
 * LoadFilters, and only then builds the report. LoadData reads that array, the event-type keys and
 * the custom-form settings into report parameters, fetches event records and turns each into a row
 * of ReportData. Failures are shown to the user in a message box, not thrown.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Reports.ReportLogic;
using Lanmerel.Keep.WebApi.Wrapper;
using Flurl;
using Flurl.Http;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Reports.ReportItemModel;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Report ViewModel for Cardholder_Attendance_Report
    /// So far only containing the functionality of a 'generic' report.
    /// </summary>
    public class CardholderAttendanceReportViewModel : GenericReportViewModel<Reports.ReportItemModel.CardholderAttendanceReportItemModel>
    {
        /// <summary>
        /// Hides the base property with the concrete metadata type; the getter casts whatever the
        /// base holds, so any other metadata type stored there throws on read.
        /// </summary>
        public new CardholderAttendanceMetadata ReportItem { get => (CardholderAttendanceMetadata)base.ReportItem; set => base.ReportItem = value; }

        #region Properties

        public string[] Filters { get; set; }

        /// <summary>
        /// Event collection name handed to the report logic in LoadData.
        /// </summary>
        public string Collection = "Events";

        #endregion

        /// <summary>
        /// Protected, so instances come from Create through ViewModelSource.Create, which builds
        /// the DevExpress POCO view model around this constructor.
        /// </summary>
        protected CardholderAttendanceReportViewModel(GenericInfo generic) : base(generic)
        {
        }

        #region Load and Close
        /// <summary>
        /// Does all its work at once and hands back an already completed task; reportMetadatType is
        /// stored as given.
        /// </summary>
        public static Task<CardholderAttendanceReportViewModel> Create(FolderInfo folder, GenericInfo report, CardholderAttendanceMetadata reportItem, Type reportMetadatType, string commonName)
        {
            var viewModel = ViewModelSource.Create(() => new CardholderAttendanceReportViewModel(report));
            // A non-empty commonName gives e.g. "Visitors" plus the Report resource; otherwise the
            // fixed attendance-report caption is used.
            viewModel.Caption = !string.IsNullOrEmpty(commonName) ? commonName + " " + Properties.Resources.Report : Properties.Resources.Cardholder_Attendance_Report;
            viewModel.ReportItem = reportItem;
            viewModel.ReportMetadataType = reportMetadatType;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }
        /// <summary>
        /// <inheritdoc cref="GenericReportViewModel{TReportItem}.Initialize"/>
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                // A custom form being set decides both whether the custom column is shown and what
                // its header reads.
                IsCustomFormSelected = ReportItem.CustomForm != null;
                CustomColumnHeader = GlobalContext.CapitilizeWord(ReportItem.CustomFormProperty);
                // Filters must be filled before the report is built, because LoadData passes
                // Filters into the report parameters.
                await LoadFilters();
                await GenerateReport();
            }
            catch (Exception ex)
            {
                // Errors here are written to the console and shown in a message box.
                Console.WriteLine(ex);
                GlobalContext.DisplayError(nameof(CardholderAttendanceReportViewModel), nameof(Initialize), ex);
            }
        }

        public override async Task LoadData()
        {
            try
            {
                // Create Report                
                var reportLogic = new CardholderAttendanceReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);

                // Create filter list of event types to match on / Define Event Types to find matching events
                var EventTypeKeys =
                    new string[] { GlobalContext.AccessGrantedEventType?.Key, GlobalContext.IntegrationServiceAccessGranted?.Key }
                    .Where(x => x != null).ToArray();
                // With no custom form both stay empty strings, and the empty property name is also
                // what each row's CustomData is looked up with.
                var convertedPropertyName = string.Empty;
                var customForm = string.Empty;
                if (ReportItem.CustomForm != null)
                {
                    convertedPropertyName = GlobalContext.CapitilizeWord(ReportItem.CustomFormProperty);
                    customForm = ReportItem.CustomForm;
                }

                // Row times are handled with the machine's local time zone; the two empty string
                // arguments are passed as they stand.
                var Reports = reportLogic.CreateCardholderAttendanceReportParams(ReportItem.HidePersonalInfo, ReportItem.IncludeChildFolders, ReportItem.CustomForm != null, EventTypeKeys, Filters, TimeZoneInfo.Local, ReportItem.ReportDate, "","", convertedPropertyName, customForm);

                // Rows come back as dynamic objects, so a missing or wrongly typed member fails
                // only when a row is built.
                List<dynamic> DataEvents = await reportLogic.LoadData(Reports, true);

                // Process Events
                var DataItems = DataEvents.Select(_ => new CardholderAttendanceReportItemModel()
                {
                    Person = _.Person,
                    Email = _.Email,
                    Mobile = _.Mobile,
                    ArrivalTime = new BindableDateTime((DateTime)_.ArrivalTime, DateTimeFormat.DefaultFormat),
                    ArrivalTimeLocal = new BindableDateTime((DateTime)_.ArrivalTime_Local, DateTimeFormat.DefaultFormat),
                    TimeZone = _.ControllerTimeZone,
                    BadgeType = _.BadgeType,
                    CardUsed = _.CardUsed,
                    Reader = _.Reader,
                    Tags = _.Tags,
                    CustomData = GlobalContext.GetCustomValue(_, convertedPropertyName)
                });
                // The Select above is deferred, so building each row (including the DateTime
                // casts) runs here at ToList and its errors land in this inner catch.
                try
                {
                    // The whole collection is swapped, not edited in place.
                    ReportData = new ObservableCollection<Reports.ReportItemModel.CardholderAttendanceReportItemModel>(DataItems.ToList());
                }
                catch (Exception ex)
                {                    
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(CardholderAttendanceReportViewModel), nameof(LoadData)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(CardholderAttendanceReportViewModel), nameof(LoadData)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Sets Filters in every branch: to an empty array when no keys are stored for the two
        /// cardholder modes, and otherwise to the output of ConvertPersonFilters.
        /// </summary>
        public async Task LoadFilters()
        {

            // For any other FilterBy value the stored keys become the keys of their people, as the
            // filter screen's Export does.
            if (ReportItem.FilterBy == CardholderAttendanceFilters.CardholderAndFolder || ReportItem.FilterBy == CardholderAttendanceFilters.CardholderOnly)
            {
                if (ReportItem.FilterByKeys.Any())
                {
                    // Loads the full records for the stored keys and wraps each one in an
                    // AssociationViewModel built with true.
                    var FilterBy = (await GlobalContext.Client.GetByIdsAsync(ReportItem.FilterByKeys)).Select(x => new AssociationViewModel(x, true));
                    // CardholderOnly maps to the Cardholder filter type and CardholderAndFolder to
                    // Visitor. This local shadows the property, hence the explicit this on the
                    // next line.
                    var Filters = await GlobalContext.ConvertPersonFilters(ReportItem.FilterBy == CardholderAttendanceFilters.CardholderOnly ? PeopleFilterType.Cardholder : PeopleFilterType.Visitor, FilterBy, Folder);
                    this.Filters = Filters;
                }
                else
                {
                    Filters = new string[] { };
                }
            }

            else
            {
                // Person keys pass through (null becoming an empty list); access level and badge
                // type keys become the keys of their people.
                Filters = await GlobalContext.ConvertPersonFilters(ReportItem.FilterBy == CardholderAttendanceFilters.AccessLevels ? PeopleFilterType.AccessLevels : ReportItem.FilterBy == CardholderAttendanceFilters.BadgeTypes ? PeopleFilterType.BadgeType : PeopleFilterType.People,
                    (ReportItem.FilterByKeys ?? new string[] { }).Select(x => new AssociationViewModel { Key = x }), Folder);
            }
        }

        #endregion

        #region Saving

        /// <summary>
        /// Nothing is saved for this report; the task completes at once.
        /// </summary>
        public override Task Saving()
        {
            return Task.CompletedTask;
        }

        #endregion

        #region Close

        /// <summary>
        /// Drops the streaming client and disposes the aggregate stream, if there is one, before
        /// the base class closes.
        /// </summary>
        public override void Close()
        {
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
        #endregion
    }
}
