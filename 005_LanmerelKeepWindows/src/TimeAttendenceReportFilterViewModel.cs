/*
 * Filter screen for a time and attendance report, used both to run the report once and to save it
 * as a scheduled job. The constructor sets defaults for a new report or loads an existing job, and
 * Initialize then refills the filters from the saved metadata when a scheduled job exists.
 * SetScheduledReportData turns the current filter state back into metadata and a job definition.
 * RunReport and Export read the report metadata that the view model holds. SelectedWeeks always
 * holds every day of whole Sunday-based weeks, and DisplayWeeks is derived from it.
 */
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using System.Linq;
using System.Windows;
using System;
using System.Collections.Generic;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;
using System.Security.Policy;
using Flurl;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class TimeAttendenceReportFilterViewModel : BaseReportFilterViewModel<TimeAndAttendanceMetadata, PeopleReportFilterView>
    {
        public virtual EntryExitReport TimeAttendenceReport { get; set; }
        public virtual PeopleFilterType PeopleFilterType { get; set; }

        public virtual DateTime? StartDate { get; set; }
        public virtual DateTime? EndDate { get; set; }

        public virtual ObservableCollection<DateTime> SelectedWeeks
        {
            get => GetProperty(() => SelectedWeeks);
            set
            {
                // Days from the week start of the first item to the end of the week of the last
                // item. For example, first and last in the same week starting S gives (S+7) - S =
                // 7. Dates two weeks apart give 14. A null or empty value uses Today at both ends,
                // which gives the current week.
                var length = (int)(ObjectPersistence.StartOfWeek(value?.LastOrDefault() ?? DateTime.Today, DayOfWeek.Sunday).AddDays(7) - ObjectPersistence.StartOfWeek(value?.FirstOrDefault() ?? DateTime.Today, DayOfWeek.Sunday)).TotalDays;
                // Replaces the incoming list with one entry per day counted from the first week
                // start. Only the first and last incoming items matter, so a two-item range
                // becomes seven or more days.
                var tempList = new ObservableCollection<DateTime>(Enumerable.Range(0, length).Select(x => ObjectPersistence.StartOfWeek(value?.FirstOrDefault() ?? DateTime.Today, DayOfWeek.Sunday).AddDays(x)));
                SetProperty(() => SelectedWeeks, tempList);
                // DisplayWeeks is computed and has no setter, so its change has to be raised by
                // hand here.
                RaisePropertyChanged(() => DisplayWeeks);
            }
        }

        /// <summary>
        /// Takes the week start of the first day, plus six days added to the week start of the last
        /// day. This always shows whole weeks, even if SelectedWeeks was built some other way.
        /// </summary>
        public virtual string DisplayWeeks => $"{ObjectPersistence.StartOfWeek(SelectedWeeks?.FirstOrDefault() ?? DateTime.Today, DayOfWeek.Sunday).ToShortDateString()} - {ObjectPersistence.StartOfWeek(SelectedWeeks?.LastOrDefault() ?? DateTime.Today, DayOfWeek.Sunday).AddDays(6).ToShortDateString()}";

        public virtual ObservableCollection<AssociationViewModel> BadgeTypes { get; set; } = new ObservableCollection<AssociationViewModel> { };
        public virtual ObservableCollection<AssociationViewModel> AccessLevels { get; set; } = new ObservableCollection<AssociationViewModel> { };
        public virtual ObservableCollection<AssociationViewModel> AssignedPeople { get; set; } = new ObservableCollection<AssociationViewModel> { };
        public virtual ObservableCollection<AssociationViewModel> InReaders { get; set; } = new ObservableCollection<AssociationViewModel> { };
        public virtual ObservableCollection<AssociationViewModel> OutReaders { get; set; } = new ObservableCollection<AssociationViewModel> { };
        public virtual bool IsSaved { get; set; } //This is to disable turning off the scheduled process once turned on, done this way so we can turn it on later if the user changes evberything and wants to

        public virtual bool ShowPeopleFilters 
        {
            get => GetProperty(() => ShowPeopleFilters);
            set => SetProperty(() => ShowPeopleFilters, value);
        }


        public TimeAttendenceReportFilterViewModel(TimeAndAttendanceMetadata item, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job) : base()
        {
            Folder = folder;
            ReportItem = item;

            // Scheduling is offered only when the folder is an InstanceInfo.
            CanSchedule = folder is InstanceInfo; //if we are not a child folder then enable the scheduling
            IsSaved = Job?.Key != null; //the schedule has been made so alow the instance span scope checkbox to disable
            // String concatenation. With no job the key is just the folder key. The folder must
            // not be null, because it is dereferenced here.
            Key = Folder.Key + Job?.Key; //makes sure we have a uniqie key for the lock key of this report


            // Span scope is shown only for enterprise instance folders whose InstanceScope link
            // points back to the folder itself.
            if (showSpanScope && folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder))
            {
                // SingleOrDefault throws if the folder has more than one InstanceScope link. If it
                // has none, span scope stays off.
                if (folder.Key == folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey)
                {
                    ShowSpanScope = true;
                    SpanScope = true;
                }
            }

            if (Job == null)
            {
                // A new report gets a daily schedule (every day of month, any month, any weekday)
                // at the current hour and minute. It also gets the current week and the ThisWeek
                // date filter.
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new CronExpressionViewModel { DayOfMonth = "*/1", Month="*", DayOfWeek="*", Hours = DateTime.Now.Hour.ToString(), Minutes = DateTime.Now.Minute.ToString() }, new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0));
                // The setter expands these two dates into the seven days of the current week.
                SelectedWeeks = new ObservableCollection<DateTime> {  ObjectPersistence.StartOfWeek(DateTime.Now, DayOfWeek.Sunday), ObjectPersistence.StartOfWeek(DateTime.Now, DayOfWeek.Sunday).AddDays(6)};
                TimeAttendenceReport = EntryExitReport.ThisWeek;
            }
            else
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                // Existing jobs take their schedule from the job. Their filters are filled in
                // later by Initialize.
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job);
            }

            SetCaption(Properties.Resources.New + " " + Properties.Resources.Time_and_Attendance_Report);
        }

        public static Task<TimeAttendenceReportFilterViewModel> Create(FolderInfo folder,PersonInfo person, TimeAndAttendanceMetadata item, bool showSpanScope = false, CronJobInfo job = null)
        {
            // ViewModelSource builds the DevExpress POCO proxy, so the virtual properties raise
            // change notifications. Folder is assigned again on the proxy after construction.
            var viewModel = ViewModelSource.Create(() => new TimeAttendenceReportFilterViewModel(item, showSpanScope, folder, person, job));
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        public override async Task<JobDefinitionInfo> GetJobDefinition()
        {
            var instance = Folder as InstanceInfo;
            if (instance != null)
            {
                var list = await GlobalContext.Client.GetJobDefinitionsAsync(instance);
                // SingleOrDefault returns null when no definition uses this assembly, and throws
                // if more than one does. The name must match the one written in
                // SetScheduledReportData.
                return list.SingleOrDefault(x => x.AssemblyFileName == "TimeAndAttendance.dll");
            }

            return null;
        }

        public override bool HasErrors()
        {
            // Checks run in order and stop at the first failure, so only one message is shown per
            // attempt.
            if (IsScheduledReport && string.IsNullOrWhiteSpace(ScheduledReportItemViewModel.CommonName))
            {
                Error = true;
                ErrorEvent.DoValidate();
                return true;
            }
            // The person-filter requirement is skipped when ShowPeopleFilters is set.
            if(!AssignedPeople.Any() && !AccessLevels.Any() && !BadgeTypes.Any() && !ShowPeopleFilters)
            {
                DXMessageBox.Show(Properties.Resources.No_Person_Filter, Properties.Resources.Error, MessageBoxButton.OKCancel, MessageBoxImage.Error);
                return true;
            }
            if (!InReaders.Any())
            {
                DXMessageBox.Show(Properties.Resources.No_In_Reader_Filter, Properties.Resources.Error, MessageBoxButton.OKCancel, MessageBoxImage.Error);
                return true;
            }
            if (!OutReaders.Any())
            {
                DXMessageBox.Show(Properties.Resources.No_Out_Reader_Filter, Properties.Resources.Error, MessageBoxButton.OKCancel, MessageBoxImage.Error);
                return true;
            }
            return false;
        }

        public override void LoadScheduledReportData()
        {
            var report = ReportItem;
            if (report != null)
            {
                SpanScope = report.IncludeChildFolders;
                HidePersonDetails = report.HidePersonalInfo;
                StartDate = report.StartDate;
                EndDate = report.EndDate;
                // Any date filter other than ThisWeek is read as a date range.
                TimeAttendenceReport = report.DateFilterBy == TimeAndAttendanceDateFilters.ThisWeek ? EntryExitReport.ThisWeek : EntryExitReport.DateRange;
                // Any FilterBy value other than AccessLevels or BadgeTypes falls back to People.
                PeopleFilterType = report.FilterBy == TimeAndAttendanceFilters.AccessLevels ? PeopleFilterType.AccessLevels : report.FilterBy == TimeAndAttendanceFilters.BadgeTypes ? PeopleFilterType.BadgeType : PeopleFilterType.People;
                // If either saved date exists, the missing one is filled in: Today for the start,
                // or the end of the current week for the end. The setter then widens the pair to
                // whole weeks.
                SelectedWeeks = report.StartDate != null || report.EndDate !=null ? new ObservableCollection<DateTime> { report.StartDate ?? DateTime.Today, report.EndDate ?? ObjectPersistence.StartOfWeek(DateTime.Today, DayOfWeek.Sunday).AddDays(6) } : new ObservableCollection<DateTime> { DateTime.Today, DateTime.Today };
            }
        }
        public async Task LoadScheduledReportDataAsync()
        {
            var exitEntry = ReportItem;
            if (exitEntry != null)
            {
                IEnumerable<BaseInfo> results;
                // Relies on PeopleFilterType already being set by LoadScheduledReportData. Only
                // the collection matching that type is loaded, and the other two keep their
                // current contents.
                if(PeopleFilterType == PeopleFilterType.People && exitEntry.FilterByKeys.Any())
                {
                    results = await GlobalContext.Client.GetByIdsAsync(exitEntry.FilterByKeys);
                    // The collections are replaced with new instances rather than filled in place,
                    // so the proxy setters notify the view.
                    AssignedPeople = new ObservableCollection<AssociationViewModel>(results.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
                else if (PeopleFilterType == PeopleFilterType.AccessLevels && exitEntry.FilterByKeys.Any())
                {
                    results = await GlobalContext.Client.GetByIdsAsync(exitEntry.FilterByKeys);
                    AccessLevels = new ObservableCollection<AssociationViewModel>(results.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
                else if (PeopleFilterType == PeopleFilterType.BadgeType && exitEntry.FilterByKeys.Any())
                {
                    results = await GlobalContext.Client.GetByIdsAsync(exitEntry.FilterByKeys);
                    BadgeTypes = new ObservableCollection<AssociationViewModel>(results.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }

                // Shows the person filters only for a saved job whose metadata has no filter keys.
                // That case is what lets HasErrors accept empty person lists.
                ShowPeopleFilters = !exitEntry.FilterByKeys.Any() && ScheduledReportItemViewModel?.CronJob?.Key != null;

                // Readers with no saved keys become empty collections. HasErrors will then reject
                // the report until readers are chosen.
                if (exitEntry.InReaders.Any()) InReaders = new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetByIdsAsync(exitEntry.InReaders)).Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                else InReaders = new ObservableCollection<AssociationViewModel>();

                if (exitEntry.OutReaders.Any()) OutReaders = new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetByIdsAsync(exitEntry.OutReaders)).Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                else OutReaders = new ObservableCollection<AssociationViewModel>();
            }
        }


        public override void RunReport()
        {
            // The key joins an empty Guid and the folder key, so each folder has one key for this
            // document. The factory is a lambda, so ReportItem and CommonName are read when it
            // runs, not when the message is sent.
            Messenger.Default.Send(new ShowDocumentRequest { Key = $"{Guid.Empty}{Folder.Key}", ViewModelFactory = async () => await TimeAttendenceReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ReportItem.GetType(), ScheduledReportItemViewModel.CommonName)});
        }

        public override void SetScheduledReportData()
        {
            var report = new TimeAndAttendanceMetadata
            {
                FilterBy = PeopleFilterType == PeopleFilterType.People ? TimeAndAttendanceFilters.People : PeopleFilterType == PeopleFilterType.AccessLevels ? TimeAndAttendanceFilters.AccessLevels : TimeAndAttendanceFilters.BadgeTypes,
                FilterByKeys = PeopleFilterType == PeopleFilterType.People ? AssignedPeople?.Where(y => y.Item?.Key != null)?.Select(x => x.Item.Key)?.ToArray() : PeopleFilterType == PeopleFilterType.AccessLevels ? AccessLevels?.Where(y => y.Item?.Key != null)?.Select(x => x.Item.Key).ToArray() : BadgeTypes?.Where(y => y.Item?.Key != null)?.Select(x => x.Item.Key).ToArray(),

                DateFilterBy = TimeAttendenceReport == EntryExitReport.ThisWeek ? TimeAndAttendanceDateFilters.ThisWeek : TimeAndAttendanceDateFilters.SelectDateRange,
                InReaders = InReaders?.Select(x => x.Item.Key)?.ToArray() ?? new string[] { },
                OutReaders = OutReaders?.Select(x => x.Item.Key)?.ToArray() ?? new string[] { },

                EndDate = SelectedWeeks.LastOrDefault(),
                StartDate = SelectedWeeks.FirstOrDefault(),
                IncludeChildFolders = SpanScope,
                HidePersonalInfo = HidePersonDetails
            };
            // Replaces the metadata the screen was opened with, so later RunReport or Export calls
            // use the new filters.
            ReportItem = report;

            var metaData = new JobDefinitionInfo
            {
                AssemblyFileName = "TimeAndAttendance.dll",
                CommonName = "TimeAndAttendanceReport",
                Monikers = new MonikerItem[]
               {
                    //the moniker needed to run the correct dll
                    new MonikerItem
                    {
                        Namespace = "Lanmerel.JobDefinitions",
                        Nickname = "TimeAndAttendanceReport",
                    }
                }
            };
            JobDefinition = metaData;
        }

        protected override async Task Initialize()
        {
            CustomForms = await GlobalContext.LoadCustomForms(Folder);
            
            // Saved values are loaded only for an existing scheduled job. The synchronous load
            // must come first because it sets PeopleFilterType, which the async load reads.
            if(ReportItem != null && ScheduledReportItemViewModel.CronJob.Key != null)
            {
                LoadScheduledReportData();
                await LoadScheduledReportDataAsync();
                await ScheduledReportItemViewModel.LoadRecipients();
            }
        }

        public override async Task Export()
        {
            try
            {
                 Exporting = true;
                // Passes only the collection that matches the current filter type.
                var people = await GlobalContext.ConvertPersonFilters(PeopleFilterType, PeopleFilterType == PeopleFilterType.AccessLevels ? AccessLevels : PeopleFilterType == PeopleFilterType.BadgeType ? BadgeTypes : AssignedPeople, Folder);
                var reportLogic = new Reports.ReportLogic.TimeAttendenceReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "Events", Folder);
                // Event types that are not available are left out instead of being sent as null
                // keys.
                var eventKeys = new[] { GlobalContext.IntegrationServiceAccessGranted?.Key, GlobalContext.AccessGrantedEventType?.Key }.Where(x => x != null).ToArray();
                // Dates come from ReportItem, not SelectedWeeks. A missing date becomes
                // DateTime.MinValue or MaxValue, so that side of the range is left open.
                dynamic exports = reportLogic.CreateTimeAndAttendanceReportPerams(HidePersonDetails, SpanScope, people, InReaders.Select(x => x.Item.Key).ToArray(), OutReaders.Select(x => x.Item.Key).ToArray(), eventKeys, new Tuple<DateTime, DateTime>(ReportItem.StartDate ?? DateTime.MinValue, ReportItem.EndDate ?? DateTime.MaxValue), "", "");
                List<object> data = await reportLogic.LoadData(exports, true);
                await GlobalContext.UnLoadedExport(data, ReportName ?? Properties.Resources.Time_and_Attendance_Report);
                Exporting = false;
            }
            catch (Exception ex)
            {
                // Exporting is reset on both paths, so a failed export does not leave the busy
                // state set.
                Exporting = false;
                DXMessageBox.Show(GlobalContext.HandleException(ex, "PeopleReportFilterViewModel", nameof(Export)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
    }
}
