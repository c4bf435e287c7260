/*
 * Builds the card deactivation report view. Create sets up the view model from report metadata,
 * and Initialize loads the filters and then generates the report. LoadFilters turns the metadata's
 * filter keys into the strings stored in Filters. LoadData combines those filters with the date
 * range from GetDateRange and the metadata flags into report parameters, fetches rows from the
 * Events collection and maps each row into a report item. Close releases the streaming state
 * before the base view model closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Reports.ReportItemModel;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using System.Windows;
using Lanmerel.Keep.JobRunner.Jobs;
using Reports.ReportLogic;
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    ///     The Card Deactivation Report ViewModel
    /// </summary>
    public class CardDeactivationReportViewModel : GenericReportViewModel<CardDeactivationReportItemModel>
    {
        /// <summary>
        /// Filter strings produced by LoadFilters and passed unchanged into the report parameters;
        /// they are null until LoadFilters has run.
        /// </summary>
        public string[] Filters { get; set; }
        /// <summary>
        /// Collection name given to the report logic each time data is loaded.
        /// </summary>
        public string Collection = "Events";
        protected CardDeactivationReportViewModel(GenericInfo generic) : base(generic)
        {
        }

        /// <summary>
        /// The caption is the common name followed by the report word when a common name is given,
        /// otherwise the fixed report title; the returned task is already complete.
        /// </summary>
        public static Task<CardDeactivationReportViewModel> Create(FolderInfo folder, GenericInfo report, CardDeactivationMetadata reportItem, Type reportMetadatType, string commonName)
        {
            var viewModel = ViewModelSource.Create<CardDeactivationReportViewModel>(() => new CardDeactivationReportViewModel(report));
            viewModel.Caption = !string.IsNullOrEmpty(commonName) ? $"{commonName} {Resources.Report}" : Resources.Card_Deactivation_Report;
            viewModel.ReportItem = reportItem;
            viewModel.ReportMetadataType = reportMetadatType;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                // Filters must be filled before the report is generated, because LoadData reads
                // them into the report parameters.
                await LoadFilters();
                await GenerateReport();
            }
            catch(Exception ex)
            {
                // A failure while loading filters or generating the report is shown to the user in
                // a message box.
                GlobalContext.DisplayError(nameof(CardDeactivationReportViewModel), nameof(Initialize), ex);
            }
            
        }
        public override async Task LoadData()
        {
            // A new client is built for each load from the shared client's base address and token.
            var logic = new CardDeactivationReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse,null,GlobalContext.USER_AGENT),Collection,Folder);
            var dateRange = GetDateRange();
            var reportParams = logic.CreateCardDeactivationReportParams(((CardDeactivationMetadata) ReportItem).HidePersonalInfo,
                 ((CardDeactivationMetadata) ReportItem).IncludeChildFolders, this.Filters, dateRange, TimeZoneInfo.Local, "", "",false);
            // Failures while fetching the data are not caught here and reach the caller; only
            // errors in the mapping below are shown in a message box.
            List<object> data = await logic.LoadData(reportParams);
            try
            {
                // Each row is read dynamically, and ActiveOn and DeactivatedOn are cast to
                // DateTime. A row where either value is null throws, so the error is reported
                // through the message box and ReportData keeps its previous value.
                ReportData = new ObservableCollection<CardDeactivationReportItemModel>(data.Select((dynamic x) => new CardDeactivationReportItemModel
                {
                    
                    Person = x.Person,
                    WorkEmail = x.WorkEmail,
                    WorkPhone = x.WorkPhone,
                    DisplayCardNumber = x.DisplayCardNumber,
                    EncodedCardNumber = x.EncodedCardNumber,
                    ActiveOn = new BindableDateTime((DateTime) x.ActiveOn, DateTimeFormat.DefaultFormat),
                    DeactivatedOn = new BindableDateTime((DateTime) x.DeactivatedOn, DateTimeFormat.DefaultFormat),
                    User = x.User,
                    Note = x.Note,
                    BadgeType = x.BadgeType,
                    AccessLevels = x.AccessLevels,
                    Tags = x.Tags
                }));
            }
            catch(Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(CardDeactivationReportViewModel), nameof(LoadData)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        private Tuple<DateTime, DateTime> GetDateRange()
        {
            // Only the TimeFrame setting uses a relative time frame; an unset value (0) or any
            // other setting falls through to the explicit start and end.
            if(((CardDeactivationMetadata)ReportItem) is { DateTimeFilterBy: not 0 } && ((CardDeactivationMetadata)ReportItem).DateTimeFilterBy == CardDeactivationDateTimeFilters.TimeFrame)
            {
                DateTimeFilter dateTimeFilter = new DateTimeFilter()
                {
                    DateTimeFilterType = DateTimeFilterType.TimeFrame,
                    TimeFrameString = ((CardDeactivationMetadata) ReportItem).TimeFrame,
                };
                // The time frame text is also set on the filter's TimeFrame before StartDate and
                // EndDate are read.
                dateTimeFilter.TimeFrame.Text = ((CardDeactivationMetadata)ReportItem).TimeFrame;
                return new Tuple<DateTime, DateTime>((DateTime)dateTimeFilter.StartDate,(DateTime)dateTimeFilter.EndDate);
            }

            else
            {
                // A missing bound leaves that side open. With only a start set, the range runs
                // from that start to DateTime.MaxValue, and with neither set it spans all dates.
                return new Tuple<DateTime, DateTime>(((CardDeactivationMetadata) ReportItem).StartDateTime ?? DateTime.MinValue, ((CardDeactivationMetadata)ReportItem).EndDateTime ?? DateTime.MaxValue);
            }
        }

        public async Task LoadFilters()
        {
            // Persons and People both fetch the keyed objects first and differ only in the filter
            // type passed to the conversion.
            if (((CardDeactivationMetadata)ReportItem).FilterBy == CardDeactivationFilters.Persons || ((CardDeactivationMetadata)ReportItem).FilterBy == CardDeactivationFilters.People)
            {
                if( ((CardDeactivationMetadata)ReportItem).FilterByKeys.Any())
                {
                    var targets =(await GlobalContext.Client.GetByIdsAsync(((CardDeactivationMetadata)ReportItem).FilterByKeys)).Select(x => new AssociationViewModel(x, true));
                    var filters = await GlobalContext.ConvertPersonFilters(((CardDeactivationMetadata)ReportItem).FilterBy == CardDeactivationFilters.People ? PeopleFilterType.AssocChildren : PeopleFilterType.Assoc, targets, this.Folder);
                    this.Filters = filters;
                }
                else
                {
                    // With no keys selected, the filter list is empty rather than null.
                    Filters = new string[]{};
                }
            }
            else
            {
                // Access level and badge type keys become the keys of their people (none for a null
                // key list).
                Filters = await GlobalContext.ConvertPersonFilters(((CardDeactivationMetadata)ReportItem).FilterBy == CardDeactivationFilters.FilterByAccessLevels ? PeopleFilterType.AccessLevels : PeopleFilterType.BadgeType,
                    (((CardDeactivationMetadata) ReportItem).FilterByKeys ?? new string[]{}).Select(x => new AssociationViewModel { Key = x }), this.Folder);
            }
        }

        public override Task Saving()
        {
            // The report keeps nothing to save, so saving completes at once.
            return Task.CompletedTask;
        }

        public override void Close()
        {
            // The streaming client is dropped and the aggregation stream disposed before the base
            // close runs.
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }

    }
}
