/*
 * Backs the filter screen for an event history report, where the user picks a date filter, a
 * people filter (people, access levels or badge types) and display options, then runs, schedules
 * or exports the report. The constructor binds the folder, builds a key and prepares a
 * ScheduledReportItemViewModel, either with a default daily schedule or loaded from an existing
 * job. Initialize restores a saved job's filters in two steps: synchronous values first, then the
 * selected items fetched by key, because the fetch depends on the restored people filter type.
 * SetScheduledReportData turns the current selections back into metadata and a job definition, and
 * Export builds its own client and reads its dates from ReportItem.
 */
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Settings;
using Client = Lanmerel.Keep.WebApi.Wrapper.Client;
using static Lanmerel.Keep.WebApi.Wrapper.Extensions;
using System.Windows;
using Lanmerel.Keep.Windows.Properties;
using System.Windows.Forms;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// Works with EventHistoryMetadata as the stored report item; its virtual properties are meant
    /// to be wrapped by a DevExpress POCO proxy created in Create.
    /// </summary>
    public class EventHistoryReportFilterViewModel : BaseReportFilterViewModel<EventHistoryMetadata, EventHistoryReportFilterView> {

        /// <summary>
        /// True if users are selecting an existing scheduled report
        /// </summary>
        public virtual bool IsSaved { get; set; }

        /// <summary>
        /// List of selected Badge Types
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> BadgeTypes { get; set; } = new();

        /// <summary>
        /// List of selected Access Levels
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> AccessLevels { get; set; } = new();

        /// <summary>
        /// List of selected people
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> AssignedPeople { get; set; } = new();

        /// <summary>
        /// Filter people filter type
        /// </summary>
        public virtual PeopleFilterType PeopleFilterType { get; set; }

        /// <summary>
        /// Event History DateRange filter type
        /// </summary>
        public virtual DateTime? StartDate { get; set; }
        public virtual DateTime? EndDate { get; set; }

        /// <summary>
        /// Only instance folders can be scheduled, and a job counts as saved when it has a key. The
        /// key joins folder and job keys, so folder "F1" with job "J9" gives "F1J9", and a null job
        /// leaves just the folder key.
        /// </summary>
        public EventHistoryReportFilterViewModel(EventHistoryMetadata item, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job) {
            Folder = folder;
            ReportItem = item;
            CanSchedule = folder is InstanceInfo;
            IsSaved = Job?.Key != null;

            Key = folder.Key + Job?.Key;

            // The span-scope option is shown, and turned on by default, only for an enterprise
            // instance whose "InstanceScope" link points back to itself. SingleOrDefault throws if
            // more than one such link exists, and the option stays hidden if there is none.
            if(showSpanScope && folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder)) {
                if (folder.Key == folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey) {
                    ShowSpanScope = true;
                    SpanScope = true;
                }
            }

            // A new report gets a schedule that runs every day at the current hour and minute. Its
            // time value keeps the earliest DateTime date with today's time, so at 14:05 it holds
            // 14:05:00 on that date.
            if(Job is null) {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new CronExpressionViewModel {
                    DayOfMonth = "*/1",
                    Month = "*",
                    DayOfWeek = "*",
                    Hours = DateTime.Now.Hour.ToString(),
                    Minutes = DateTime.Now.Minute.ToString()
                }, new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, DateTime.Now.Hour, DateTime.Now.Minute, 0));
            } else {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                // An existing job supplies its own schedule, so no default cron values are built.
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job);
            }
            // The caption reads "New Event History Report" for saved jobs as well.
            SetCaption("New Event History Report");
        }

        /// <summary>
        /// Static creator method to be used in poco view model
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="person"></param>
        /// <param name="item"></param>
        /// <param name="showSpanScope"></param>
        /// <param name="job"></param>
        /// <returns></returns>
        public static Task<EventHistoryReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, EventHistoryMetadata item, bool showSpanScope = false, CronJobInfo job = null) {
            // ViewModelSource.Create builds the POCO proxy so virtual properties raise change
            // notifications. Task.FromResult returns an already completed task because no async
            // work happens here.
            var vm = ViewModelSource.Create(() => new EventHistoryReportFilterViewModel(item, showSpanScope, folder, person, job));
            vm.Folder = folder;
            return Task.FromResult(vm);
        }

        /// <summary>
        /// Override job definition retreiving for debug and filter report
        /// </summary>
        /// <returns></returns>
        public override async Task<JobDefinitionInfo> GetJobDefinition() {
            // Only instance folders have job definitions. SingleOrDefault gives null when no
            // definition uses EventHistory.dll and throws if more than one does.
            if(Folder is InstanceInfo instance) {

                return (await GlobalContext.Client.GetJobDefinitionsAsync(instance)).SingleOrDefault(x => x.AssemblyFileName == "EventHistory.dll");
            }
            return null;
        }
        /// <summary>
        /// check for errors on save
        /// </summary>
        /// <returns></returns>
        public override bool HasErrors() {
            // A scheduled report must have a common name; Error is set and validation raised so
            // the view can flag the field.
            if(IsScheduledReport && string.IsNullOrWhiteSpace(ScheduledReportItemViewModel.CommonName)) {
                Error = true;
                ErrorEvent.DoValidate();
                return true;
            }
            // At least one of the three collections must hold an item, whichever filter type is
            // selected. The message box result is not checked, so both OK and Cancel block the
            // save.
            if (!AssignedPeople.Any() && !AccessLevels.Any() && !BadgeTypes.Any()) {
                DXMessageBox.Show("No Person Filter Selected, you must select a filter to run this report", Resources.Error, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                return true;
            }
            return false;
        }

        /// <summary>
        /// load the filter values of the scheduled report
        /// </summary>
        public override void LoadScheduledReportData() {
            // Copies stored metadata into the bound properties. Missing dates widen to the full
            // DateTime range, an unknown date filter falls back to Today and an unknown people
            // filter falls back to Person.
            var item = ReportItem;
            if (item is null) {
                return;
            }
            TimeSpan = item.TimeFrame;
            StartDate = item.StartDate ?? DateTime.MinValue;
            EndDate = item.EndDate ?? DateTime.MaxValue;
            DateTimeFilterType = item.DateTimeFilterBy switch {
                EventHistoryDateFilter.Today => DateTimeFilterType.Today,
                EventHistoryDateFilter.TimeFrame => DateTimeFilterType.TimeFrame,
                EventHistoryDateFilter.DateRange => DateTimeFilterType.DateRange,
                _ => DateTimeFilterType.Today,
            };
            PeopleFilterType = item.FilterBy switch {
                EventHistoryFilters.Person => PeopleFilterType.Person,
                EventHistoryFilters.AccessLevels => PeopleFilterType.AccessLevels,
                EventHistoryFilters.BadgeType => PeopleFilterType.BadgeType,
                _ => PeopleFilterType.Person,
            };
            SpanScope = item.IncludeChildFolders;
            HidePersonDetails = item.HidePersonalInfo;
           
        }

        /// <summary>
        /// load our async data
        /// </summary>
        /// <returns></returns>
        public async Task LoadScheduledReportDataAsync() {
            var item = ReportItem;
            if(item is null) {
                return;
            }

            // Only the collection matching the restored PeopleFilterType is filled, so
            // LoadScheduledReportData must run first. The collection is replaced rather than
            // appended to, and each item is created with true as its second argument.
            if(PeopleFilterType is PeopleFilterType.Person && item.FilterByKeys.Any()) {
                var items = await GlobalContext.Client.GetByIdsAsync(item.FilterByKeys);
                AssignedPeople = new ObservableCollection<AssociationViewModel>(items.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
            } else if (PeopleFilterType is PeopleFilterType.AccessLevels && item.FilterByKeys.Any()) {
                var items = await GlobalContext.Client.GetByIdsAsync(item.FilterByKeys);
                AccessLevels = new ObservableCollection<AssociationViewModel>(items.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
            } else if (PeopleFilterType is PeopleFilterType.BadgeType && item.FilterByKeys.Any()) {
                var items = await GlobalContext.Client.GetByIdsAsync(item.FilterByKeys);
                BadgeTypes = new ObservableCollection<AssociationViewModel>(items.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
            }

        }

        /// <summary>
        /// run the report filter
        /// </summary>
        public override void RunReport() {
            // A new GUID prefix gives each run its own document key, so repeated runs open
            // separate documents. The factory lambda reads ReportItem and the common name when the
            // document is created, not when the message is sent.
            Messenger.Default.Send(new ShowDocumentRequest {
                Key = Guid.NewGuid().ToString() + Folder.Key,
                ViewModelFactory = async () => await EventHistoryReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ReportItem.GetType(), ScheduledReportItemViewModel.CommonName),
            });
        }

        /// <summary>
        /// Create our Scheduled Report data
        /// </summary>
        public override void SetScheduledReportData() {

            // Builds the metadata from the current selections. A null time frame becomes "1h", and
            // any date filter other than TimeFrame or DateRange becomes Today. An unknown people
            // filter maps to BadgeType here, although loading maps unknown values to Person. Keys
            // come only from the collection matching the filter type, and items with no key are
            // dropped: three assigned people where one has a null Item give two keys.
            var item = new EventHistoryMetadata {
                TimeFrame = TimeSpan ?? "1h",
                DateTimeFilterBy = DateTimeFilterType switch {
                    DateTimeFilterType.TimeFrame => EventHistoryDateFilter.TimeFrame,
                    DateTimeFilterType.DateRange => EventHistoryDateFilter.DateRange,
                    _ => EventHistoryDateFilter.Today,
                },
                StartDate = StartDate,
                EndDate = EndDate,
                IncludeChildFolders = SpanScope,
                HidePersonalInfo = HidePersonDetails,
                FilterBy = PeopleFilterType switch {
                    PeopleFilterType.Person => EventHistoryFilters.Person,
                    PeopleFilterType.AccessLevels => EventHistoryFilters.AccessLevels,
                    PeopleFilterType.BadgeType => EventHistoryFilters.BadgeType,
                    _ => EventHistoryFilters.BadgeType
                },
                FilterByKeys = PeopleFilterType switch {
                    PeopleFilterType.Person => AssignedPeople?.Where(x=>x.Item?.Key != null).Select(x => x.Item.Key).ToArray(),
                    PeopleFilterType.AccessLevels => AccessLevels?.Where(y=>y.Item?.Key != null).Select(x => x.Item.Key).ToArray(),
                    _ => BadgeTypes?.Where(y => y.Item?.Key != null).Select(x => x.Item.Key).ToArray()
                }
                 
            };
            // Replacing ReportItem means later runs, exports and saves use this snapshot. The job
            // definition names the same assembly that GetJobDefinition searches for.
            ReportItem = item;
            JobDefinition = new JobDefinitionInfo {
                AssemblyFileName = "EventHistory.dll",
                CommonName = "EventHistoryReport",
                Monikers = new MonikerItem[] {
                            new MonikerItem {
                                Namespace = "Lanmerel.JobDefinitions",
                                Nickname = "EventHistoryReport"
                            }
                        }
            };
        }

        /// <summary>
        /// Async data loader
        /// </summary>
        /// <returns></returns>
        protected override async Task Initialize() {
            // Saved filters load only when both a report item and a job key exist. The order
            // matters: synchronous values set PeopleFilterType, the async load reads it, and
            // recipients load last.
            CustomForms = await GlobalContext.LoadCustomForms(Folder);
            if (ReportItem is not null && ScheduledReportItemViewModel.CronJob.Key is not null) {
                LoadScheduledReportData();
                await LoadScheduledReportDataAsync();
                await ScheduledReportItemViewModel.LoadRecipients();
            }
        }

        /// <summary>
        /// Gives the export's start and end. For a time frame, a DateTimeFilter computes both ends
        /// from the stored frame text, which is assigned to both TimeFrameString and
        /// TimeFrame.Text. Every other filter type uses the stored dates, with missing ones widened
        /// to the full DateTime range.
        /// </summary>
        private Tuple<DateTime, DateTime> GetDateRange() {
            var reportItem = ReportItem;
            if (reportItem?.DateTimeFilterBy == EventHistoryDateFilter.TimeFrame) {
                DateTimeFilter filter = new DateTimeFilter {
                    DateTimeFilterType = DateTimeFilterType.TimeFrame,
                    TimeFrameString = reportItem.TimeFrame
                };
                filter.TimeFrame.Text = reportItem.TimeFrame;
                return new Tuple<DateTime, DateTime>(filter.StartDate.Value, filter.EndDate.Value);
            }
            return new Tuple<DateTime, DateTime>(ReportItem.StartDate ?? DateTime.MinValue, reportItem.EndDate ?? DateTime.MaxValue);
        }

        /// <summary>
        /// Export our report view
        /// </summary>
        /// <returns></returns>
        public override async Task Export() {
            try {
                Exporting = true;
                // Passes the collection matching the filter type, with AssignedPeople as the
                // fallback, and ConvertPersonFilters turns it into the panel keys the export query
                // uses.
                var panelKeys = await GlobalContext.ConvertPersonFilters(PeopleFilterType, PeopleFilterType is PeopleFilterType.AccessLevels ? AccessLevels : PeopleFilterType is PeopleFilterType.BadgeType ? BadgeTypes : AssignedPeople, Folder);
                // The export runs through a separate client built from the current address and
                // token. Hide-details and span scope are read as shown; the dates come from
                // ReportItem, so they reflect the last saved or loaded metadata.
                var template = new Reports.ReportLogic.EventHistoryLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "Events", Folder);
                var dates = GetDateRange();
                // Results are requested in the local time zone, and the two trailing arguments are
                // passed as empty strings.
                var excelParams = template.CreateEventHistoryReportPerams(HidePersonDetails, SpanScope, panelKeys, dates, TimeZoneInfo.Local, "", "");
                List<object> data = await template.LoadData(excelParams);
                // The exported file is named after ReportName, or after the resource title when
                // ReportName is null.
                await GlobalContext.UnLoadedExport(data, ReportName ?? Resources.Event_History_Report);
                // Exporting is cleared on both the success path and the failure path so the busy
                // state cannot stick after an error.
                Exporting = false;
            } catch (Exception ex) {
                Exporting = false;
                // The error text comes from HandleException, which is given this class and method
                // name. The method then returns without rethrowing.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "EventHistoryReportFilterViewModel", "Export"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK);
                return;
            }
        }
    }
}
