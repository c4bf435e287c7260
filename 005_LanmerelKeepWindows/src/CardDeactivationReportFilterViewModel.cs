/*
 * A view model for the card deactivation report's filter screen. It holds the chosen filters
 * (people by person, access level or badge type; a date range or time frame; child-folder scope;
 * hidden personal details) and converts them to and from a CardDeactivationMetadata object. When a
 * ReportItem exists and the scheduled job has a key, Initialize first copies plain fields with
 * LoadScheduledReportData and then fetches the selected objects with LoadScheduledReportDataAsync,
 * which depends on the PeopleFilterType set in the first step. SetScheduledReportData does the
 * reverse, and RunReport and Export turn the current settings into a report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.JobRunner.Jobs;
using DevExpress.Utils;
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Xpf.Editors;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Editors.Helpers;
using System.Data;
using System.Windows.Controls;
using DevExpress.Xpf.Layout.Core;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.POCO;
using Reports.ReportLogic;
using System.Net.Http;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    #region Card Deactivation


    /// <summary>
    /// Filter view model for one folder, optionally bound to an existing scheduled job. The three
    /// collections hold the selections for each people filter, and only the one matching
    /// PeopleFilterType is read or written.
    /// </summary>
    public class CardDeactivationReportFilterViewModel : BaseReportFilterViewModel<CardDeactivationMetadata, CardDeactivationReportFilterView>
    {
        public virtual ObservableCollection<AssociationViewModel> BadgeTypes { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AssociationViewModel> AccessLevels { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AssociationViewModel> AssignedPeople { get; set; } = new ObservableCollection<AssociationViewModel>();
        /// <summary>
        /// True only when the constructor received a job whose Key is not null.
        /// </summary>
        public virtual bool IsSaved { get; set; }
        public virtual PeopleFilterType PeopleFilterType { get; set; }
        public virtual DateTime? StartDate { get; set; }
        public virtual DateTime? EndDate { get; set; }
        /// <summary>
        /// Configures scope and scheduling from the folder, then creates the schedule view model,
        /// either with defaults or loaded from the given job.
        /// </summary>
        public CardDeactivationReportFilterViewModel(CardDeactivationMetadata item, Boolean showSpanScope, FolderInfo folder, PersonInfo person, Keep.WebApi.Model.CronJobInfo Job)
        {
            this.Folder = folder;
            this.ReportItem = item;
            // Scheduling is offered only when the folder is an InstanceInfo.
            this.CanSchedule = folder is InstanceInfo;
            this.IsSaved = Job?.Key != null;
            this.Key = folder.Key + Job?.Key;
            if(showSpanScope && folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(this.Folder))
            {
                // The span-scope option is shown and switched on only when the folder's single
                // InstanceScope link points back at the folder itself. SingleOrDefault throws if
                // the folder has more than one such link.
                if(folder.Key == folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey)
                {
                    this.ShowSpanScope = true;
                    this.SpanScope = true;
                }
            }
            // A new job defaults to running every day at the current time. For example, at 14:05
            // Hours is "14" and Minutes is "5".
            if(Job == null)
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                var cronExp = new CronExpressionViewModel
                {
                    DayOfMonth = "*/1",
                    Month = "*",
                    DayOfWeek = "*",
                    Hours = DateTime.Now.Hour.ToString(),
                    Minutes = DateTime.Now.Minute.ToString()
                };
                // The date part is year 1, so this value carries only the time of day.
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, cronExp, new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0));
            }
            else
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                // An existing job is loaded as it is, with no person or default schedule.
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null, null);
            }
            SetCaption(Properties.Resources.New + " " + Properties.Resources.Card_Deactivation_Report);
        }

        #region CreateStatics
        public static Task<CardDeactivationReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, CardDeactivationMetadata item, Boolean showSpanScope = false, Keep.WebApi.Model.CronJobInfo job = null)
        {
            // ViewModelSource.Create builds the DevExpress POCO proxy, which raises change
            // notifications for the virtual properties. Folder is then set again on the proxy.
            var ret = ViewModelSource.Create(() => new CardDeactivationReportFilterViewModel(item, showSpanScope, folder, person, job));
            ret.Folder = folder;
            return Task.FromResult(ret);
        }
        #endregion CreateStatics

        #region implementation of an API

        /// <summary>
        /// Looks up the job definition whose assembly file name matches the one written in
        /// SetScheduledReportData. Returns null for non-instance folders or when no definition
        /// matches.
        /// </summary>
        public override async Task<JobDefinitionInfo> GetJobDefinition()
        {
            var instance = Folder as InstanceInfo;
            if(instance != null)
            {
                await GlobalContext.Client.GetJobDefinitionsAsync(instance);
                return (await GlobalContext.Client.GetJobDefinitionsAsync(instance)).FirstOrDefault(x => x.AssemblyFileName == "CardDeactivation.dll");
            }

            return null;
        }
        /// <summary>
        /// The only error checked is a scheduled report with a blank name. In that case the error
        /// flag is set and validation is triggered.
        /// </summary>
        public override bool HasErrors()
        {
            if(IsScheduledReport && String.IsNullOrWhiteSpace(ScheduledReportItemViewModel.CommonName))
            {
                Error = true;
                ErrorEvent.DoValidate();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Copies stored metadata into the filter properties without any API calls. A missing start
        /// date becomes DateTime.MinValue and a missing end date becomes DateTime.MaxValue.
        /// </summary>
        public override void LoadScheduledReportData()
        {
            var data = this.ReportItem;
            if(data != null)
            {
                TimeSpan = data.TimeFrame;
                StartDate = data.StartDateTime ?? DateTime.MinValue;
                EndDate = data.EndDateTime ?? DateTime.MaxValue;
                DateTimeFilterType = data.DateTimeFilterBy == Keep.JobRunner.Jobs.CardDeactivationDateTimeFilters.DateRange ? DateTimeFilterType.DateRange : data.DateTimeFilterBy == Keep.JobRunner.Jobs.CardDeactivationDateTimeFilters.TimeFrame ? DateTimeFilterType.TimeFrame : DateTimeFilterType.None;
                PeopleFilterType = data.FilterBy == Keep.JobRunner.Jobs.CardDeactivationFilters.FilterByPerson ? PeopleFilterType.AssignedPeople : data.FilterBy == Keep.JobRunner.Jobs.CardDeactivationFilters.FilterByAccessLevels ? PeopleFilterType.AccessLevels : PeopleFilterType.BadgeType;
                // This assignment overwrites the one above, so the final mapping is: access levels
                // stay access levels, badge type stays badge type, and any other value becomes
                // AssignedPeople.
                PeopleFilterType = data.FilterBy == Keep.JobRunner.Jobs.CardDeactivationFilters.FilterByAccessLevels ? PeopleFilterType.AccessLevels : data.FilterBy == Keep.JobRunner.Jobs.CardDeactivationFilters.FilterByBadgeType ? PeopleFilterType.BadgeType : PeopleFilterType.AssignedPeople;
                SpanScope = data.IncludeChildFolders;
                HidePersonDetails = data.HidePersonalInfo;
            }
        }

        //Loads data that requires calls to API
        public async Task LoadScheduledReportDataAsync()
        {
            var data = this.ReportItem;
            if(data != null)
            {
                // Objects are fetched only for the active filter type and only when there are
                // stored keys. Each branch replaces the whole collection, and every item is
                // wrapped with the flag set to true.
                if(PeopleFilterType == PeopleFilterType.AssignedPeople && data.FilterByKeys.Any())
                {
                    var people = await GlobalContext.Client.GetByIdsAsync(data.FilterByKeys);
                    this.AssignedPeople = new ObservableCollection<AssociationViewModel>(people.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
                else if(PeopleFilterType == PeopleFilterType.AccessLevels && data.FilterByKeys.Any())
                {
                    var accessLevels = await GlobalContext.Client.GetByIdsAsync(data.FilterByKeys);
                    this.AccessLevels = new ObservableCollection<AssociationViewModel>(accessLevels.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
                else if(PeopleFilterType == PeopleFilterType.BadgeType && data.FilterByKeys.Any())
                {
                    var badgeTypes = await GlobalContext.Client.GetByIdsAsync(data.FilterByKeys);
                    this.BadgeTypes = new ObservableCollection<AssociationViewModel>(badgeTypes.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
            }
        }
        /// <summary>
        /// Opens the report as a document through the default DevExpress messenger.
        /// </summary>
        public override void RunReport()
        {
            var msg = new ShowDocumentRequest
            {
                Key = new Guid().ToString() + Folder.Key,
                ViewModelFactory = async () =>
                {
                    // The factory runs when the document is created and reads ReportItem at that
                    // time. Edits made on screen reach the report only after
                    // SetScheduledReportData has replaced ReportItem.
                    return await CardDeactivationReportViewModel.Create(this.Folder, new GenericInfo(), this.ReportItem, this.ReportItem.GetType(), ScheduledReportItemViewModel.CommonName);
                }
            };
            DevExpress.Mvvm.MessengerExtensions.Send(DevExpress.Mvvm.Messenger.Default, msg);
        }
        /// <summary>
        /// Builds a new metadata object from the screen state, replaces ReportItem with it, and
        /// sets the job definition used for scheduling.
        /// </summary>
        public override void SetScheduledReportData()
        {
            var serializer = new CardDeactivationMetadata
            {
                HidePersonalInfo = this.HidePersonDetails
            };
            // When no time frame is chosen, "1h" is stored.
            serializer.TimeFrame = this.TimeSpan ?? "1h";
            serializer.DateTimeFilterBy = (this.DateTimeFilterType == DateTimeFilterType.TimeFrame ? Keep.JobRunner.Jobs.CardDeactivationDateTimeFilters.TimeFrame : DateTimeFilterType == DateTimeFilterType.DateRange ? Keep.JobRunner.Jobs.CardDeactivationDateTimeFilters.DateRange : Keep.JobRunner.Jobs.CardDeactivationDateTimeFilters.None);
            serializer.StartDateTime = StartDate;
            serializer.EndDateTime = EndDate;
            serializer.IncludeChildFolders = SpanScope;
            // Any people filter other than AssignedPeople or AccessLevels is stored as badge type.
            serializer.FilterBy = this.PeopleFilterType == PeopleFilterType.AssignedPeople ? Keep.JobRunner.Jobs.CardDeactivationFilters.FilterByPerson : this.PeopleFilterType == PeopleFilterType.AccessLevels ? Keep.JobRunner.Jobs.CardDeactivationFilters.FilterByAccessLevels : Keep.JobRunner.Jobs.CardDeactivationFilters.FilterByBadgeType;
            // Keys come only from the collection for the active filter, and items without an Item
            // key are skipped. If that collection is null, FilterByKeys is null.
            serializer.FilterByKeys = (this.PeopleFilterType != PeopleFilterType.AssignedPeople ? (this.PeopleFilterType == PeopleFilterType.AccessLevels ? this.AccessLevels?.Where(y => y.Item?.Key != null).Select(x => x.Item.Key).ToArray() : this.BadgeTypes?.Where(y => y.Item?.Key != null).Select(x => x.Item.Key).ToArray()) : this.AssignedPeople?.Where(y => y.Item?.Key != null).Select(x => x.Item.Key).ToArray());
            ReportItem = serializer;
            // The assembly file name must match the one GetJobDefinition searches for.
            JobDefinition = new JobDefinitionInfo()
            {
                AssemblyFileName = "CardDeactivation.dll",
                CommonName = $"CardDeactivationReport",
                Monikers = new MonikerItem[]
                {
                    new MonikerItem
                    {
                        Namespace = "Lanmerel.JobDefinitions",
                        Nickname = "CardDeactivationReport"
                    }
                }
            };
        }
        /// <summary>
        /// Custom forms are loaded every time. Saved filter data is loaded only when a ReportItem
        /// exists and the cron job has a key.
        /// </summary>
        protected override async Task Initialize()
        {
            this.CustomForms = await GlobalContext.LoadCustomForms(this.Folder);
            // The synchronous load must run first, because the async load branches on the
            // PeopleFilterType it sets.
            if(this.ReportItem != null && this.ScheduledReportItemViewModel.CronJob.Key != null)
            {
                LoadScheduledReportData();
                await LoadScheduledReportDataAsync();
                await this.ScheduledReportItemViewModel.LoadRecipients();
            }
        }
        /// <summary>
        /// Returns the report's start and end as a tuple, or null when ReportItem is not
        /// CardDeactivationMetadata.
        /// </summary>
        private Tuple<DateTime, DateTime> GetDateRange()
        {
            var config = this.ReportItem;
            if(config is CardDeactivationMetadata cardDeactivationMetadata)
            {
                if (cardDeactivationMetadata.DateTimeFilterBy != CardDeactivationDateTimeFilters.None &&
                    cardDeactivationMetadata.DateTimeFilterBy == CardDeactivationDateTimeFilters.TimeFrame)
                {
                    // For a time frame, DateTimeFilter works out the dates from the stored text.
                    // Its StartDate and EndDate are read as non-null values.
                    var dateTimeFilter = new DateTimeFilter
                    {
                        DateTimeFilterType = DateTimeFilterType.TimeFrame,

                        TimeFrameString = cardDeactivationMetadata.TimeFrame
                    };
                    dateTimeFilter.TimeFrame.Text = cardDeactivationMetadata.TimeFrame;
                    return new Tuple<DateTime, DateTime>(dateTimeFilter.StartDate.Value, dateTimeFilter.EndDate.Value);
                }
                else
                {
                    // For a date range or no date filter, the stored dates are used, with an open
                    // minimum and maximum when they are missing.
                    var startDate = cardDeactivationMetadata.StartDateTime ?? DateTime.MinValue;
                    var endDate = cardDeactivationMetadata.EndDateTime ?? DateTime.MaxValue;
                    return new Tuple<DateTime, DateTime>(startDate, endDate);
                }
            }
            return null;
        }
        /// <summary>
        /// Exports rows directly, without opening the report document. Exporting is set while the
        /// work runs and cleared on both success and failure.
        /// </summary>
        public override async Task Export()
        {
            try
            {
                Exporting = true;
                // Chooses the collection the same way as SetScheduledReportData, except that here
                // the fallback is AssignedPeople.
                var filters = await GlobalContext.ConvertPersonFilters(this.PeopleFilterType, this.PeopleFilterType == PeopleFilterType.AccessLevels ? AccessLevels
                    : this.PeopleFilterType == PeopleFilterType.BadgeType ? BadgeTypes : AssignedPeople, Folder);
                // A separate API client is built from the global client's base address and token.
                var exportHandler = new CardDeactivationReportLogic(
                    new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT),
                    "Events",
                    Folder
                );
                var dateRangeAndNote = GetDateRange();
                // Uses the current ReportItem for dates but the live screen values for the other
                // filters.
                dynamic exportHandlerParams = exportHandler.CreateCardDeactivationReportParams(HidePersonDetails, SpanScope, filters, dateRangeAndNote, TimeZoneInfo.Local, "", "", true);
                List<object> tableData = await exportHandler.LoadData(exportHandlerParams);
                await GlobalContext.UnLoadedExport(
                    tableData,
                    ReportName ?? Properties.Resources.Card_Deactivation_Report);
                Exporting = false;
            }
            catch(Exception arg)
            {
                Exporting = false;
                // Failures are shown in a message box and not rethrown.
                DXMessageBox.Show(GlobalContext.HandleException(arg, "CardDeactivationReportFilterViewModel", "Export"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
        #endregion implementation of an API
    }
    #endregion
}
