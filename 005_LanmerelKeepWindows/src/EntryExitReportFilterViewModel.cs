/*
 * Holds the filter dialog state for an entry and exit report: a person filter (people, access
 * levels or badge types), in and out reader lists, a week, scope and privacy options. From that
 * state it exports matching events, opens the report view, or writes the choices into an
 * EntryAndExitMetadata and job definition for scheduling. The constructor sets up either a new
 * schedule or an existing cron job. When a saved job exists, Initialize runs
 * LoadScheduledReportData before LoadScheduledReportDataAsync, because the async step branches on
 * the PeopleFilterType that the first sets. SetScheduledReportData is the reverse mapping, from
 * bound properties back into ReportItem.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.JobRunner.Jobs;
using Reports.ReportLogic;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Formatting = Newtonsoft.Json.Formatting;

namespace Lanmerel.Keep.Windows
{
    /// <summary>Entry and exit report filter</summary>
    public class EntryExitReportFilterViewModel : BaseReportFilterViewModel<EntryAndExitMetadata, PeopleReportFilterView>
    {
        #region Properties

        /// <summary>
        /// True only when the view model was built with a job that has a key.
        /// </summary>
        public virtual bool IsSaved
        {
            get;
            set;
        }

        /// <summary>
        /// Stored in the metadata as DateFilterBy; on load, any value other than ThisWeek becomes
        /// LastWeek.
        /// </summary>
        public virtual EntryExitReport EntryExitReport { get; set; } = EntryExitReport.ThisWeek;

        /// <summary>
        /// Only one of BadgeTypes, AccessLevels and AssignedPeople is read by Export and
        /// SetScheduledReportData, chosen by PeopleFilterType.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> BadgeTypes { get; set; } = new();

        public virtual ObservableCollection<AssociationViewModel> AccessLevels { get; set; } = new();

        public virtual ObservableCollection<AssociationViewModel> AssignedPeople { get; set; } = new();

        /// <summary>
        /// Reader keys for the in and out sides are passed as separate lists, and HasErrors
        /// requires both to be non-empty.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> InReaders { get; set; } = new();

        public virtual ObservableCollection<AssociationViewModel> OutReaders { get; set; } = new();

        #endregion Properties

        #region ctor

        public EntryExitReportFilterViewModel(EntryAndExitMetadata item, Boolean showSpanScope, FolderInfo? folder, PersonInfo person, CronJobInfo? Job)
        {
            Folder = folder;
            ReportItem = item;
            CanSchedule = folder is InstanceInfo;
            IsSaved = Job?.Key != null;
            // Concatenates the folder key and job key; with no job the key is just the folder key.
            Key = $"{folder.Key}{Job?.Key}";
            // Span scope is offered only when requested, the folder is an enterprise instance, and
            // its single "InstanceScope" link points back to the folder itself. SingleOrDefault
            // throws if there are several such links.
            if (showSpanScope && folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder))
            {
                if (folder.Key == folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")
                                    ?.LinkedObjectKey)
                {
                    ShowSpanScope = true;
                    SpanScope = true;
                }
            }

            if (Job == null)
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new CronExpressionViewModel()
                {
                    DayOfMonth = "*/1",
                    Month = "*",
                    DayOfWeek = "*",
                    Hours = DateTime.Now.Hour.ToString(),
                    Minutes = DateTime.Now.Minute.ToString()
                },
                    new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0));
                DayInWeek = DateTime.Now;
            }
            else
            {
                // An existing job is loaded from the job itself, with no person or default cron
                // values.
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null, null);
            }

            SetCaption($"{Properties.Resources.New} {Properties.Resources.Entry_and_Exit_Report}");
        }

        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO proxy so the virtual properties raise
        /// change notifications. The task is already completed, because no asynchronous work is
        /// done.
        /// </summary>
        public static Task<EntryExitReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, EntryAndExitMetadata item, Boolean showSpanScope = false, CronJobInfo? job = null)
        {
            var viewModel = ViewModelSource.Create<EntryExitReportFilterViewModel>(() => new EntryExitReportFilterViewModel(item, showSpanScope, folder, person, job));
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        #endregion ctor

        #region Methods

        public async override Task Export()
        {
            try
            {
                Exporting = true;
                // The list sent depends on PeopleFilterType: AccessLevels uses AccessLevels,
                // BadgeType uses BadgeTypes, and anything else uses AssignedPeople.
                var ids = await GlobalContext.ConvertPersonFilters(PeopleFilterType, PeopleFilterType == PeopleFilterType.AccessLevels ? AccessLevels : PeopleFilterType == PeopleFilterType.BadgeType ? BadgeTypes : AssignedPeople, Folder);
                // A separate client is built from the global client's base address and token for
                // this query.
                var PeopleReportLogic = new EntryExitLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "Events", Folder);
                // Only access-granted event types are searched; a type that is not loaded is
                // dropped, so the array can be empty.
                var eventMonikersToSearch = new[] { GlobalContext.IntegrationServiceAccessGranted?.Key, GlobalContext.AccessGrantedEventType?.Key }.Where(x => x != null);
                // Dates come from ReportItem, not from DayInWeek, and a missing start or end
                // widens to DateTime.MinValue or MaxValue.
                var report = PeopleReportLogic.CreateEntryExitReportPerams(HidePersonDetails, SpanScope, ids, InReaders.Select(x => x.Item.Key).ToArray(), OutReaders.Select(x => x.Item.Key).ToArray(), eventMonikersToSearch.ToArray(),
                    new Tuple<DateTime, DateTime>(ReportItem.StartDate ?? DateTime.MinValue, ReportItem.EndDate ?? DateTime.MaxValue));
                List<object> eventsToLoad = await PeopleReportLogic.LoadData(report, true);
                await GlobalContext.UnLoadedExport(eventsToLoad, ReportName ?? Properties.Resources.People_Report);
                Exporting = false;
            }
            catch (Exception ex)
            {
                // Exporting is reset on both paths so the busy state clears after a failure.
                Exporting = false;
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(PeopleReportFilterViewModel), nameof(Export)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public override async Task<JobDefinitionInfo?> GetJobDefinition()
        {
            // Only instance folders have job definitions; any other folder yields null.
            if (Folder is InstanceInfo instance)
            {
                var def = await GlobalContext.Client.GetJobDefinitionsAsync(instance);
                // Matched by the same assembly file name that SetScheduledReportData writes;
                // SingleOrDefault throws if two definitions share it.
                return def.SingleOrDefault(x => x.AssemblyFileName == "EntryAndExit.dll");
            }
            return null;
        }

        public override bool HasErrors()
        {
            // Checks run in order and return at the first failure. A scheduled report without a
            // name is flagged through Error and validation rather than a message box.
            if (IsScheduledReport && string.IsNullOrWhiteSpace(ScheduledReportItemViewModel.CommonName))
            {
                Error = true;
                ErrorEvent.DoValidate();
                return true;
            }

            // Passes if any of the three lists has items, whatever PeopleFilterType is, or if
            // ShowPeopleFilters is set for a saved job that has no filter keys.
            if (!AssignedPeople.Any() && !AccessLevels.Any() && !BadgeTypes.Any() && !ShowPeopleFilters)
            {
                DXMessageBox.Show(Properties.Resources.No_Person_Filter, Properties.Resources.Error, MessageBoxButton.OKCancel, MessageBoxImage.Error);
                return true;
            }

            if (DayInWeek == null)
            {
                DXMessageBox.Show(Properties.Resources.Day_in_week_empty, Properties.Resources.Error, MessageBoxButton.OKCancel, MessageBoxImage.Error);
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
            // Copies the synchronous fields from the loaded metadata; FilterBy values other than
            // AccessLevels or BadgeType map to Person.
            var exitEntry = ReportItem;
            if (exitEntry != null)
            {
                SpanScope = exitEntry.IncludeChildFolders;
                StartDate = exitEntry.StartDate;
                EndDate = exitEntry.EndDate;
                EntryExitReport = exitEntry.DateFilterBy == EntryAndExitDateFilters.ThisWeek ? EntryExitReport.ThisWeek : EntryExitReport.LastWeek;
                PeopleFilterType = exitEntry.FilterBy == EntryAndExitFilters.AccessLevels ? PeopleFilterType.AccessLevels : exitEntry.FilterBy == EntryAndExitFilters.BadgeType ? PeopleFilterType.BadgeType : PeopleFilterType.Person;
                // StartDate is stored as the week start, so using it as DayInWeek reproduces the
                // saved week in SelectedWeek.
                DayInWeek = StartDate;
                HidePersonDetails = exitEntry.HidePersonalInfo;
            }
        }

        /// <summary>
        /// Load items in async
        /// </summary>
        /// <returns></returns>
        public async Task LoadScheduledReportDataAsync()
        {
            var exitEntry = ReportItem;
            if (exitEntry != null)
            {
                // Fetches items only for the list matching the PeopleFilterType set by
                // LoadScheduledReportData, and skips the call when there are no keys.
                if (PeopleFilterType == PeopleFilterType.Person && exitEntry.FilterByKeys.Any())
                    AssignedPeople = new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetByIdsAsync(exitEntry.FilterByKeys)).Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>()); 
                else if (PeopleFilterType == PeopleFilterType.AccessLevels && exitEntry.FilterByKeys.Any())
                    AccessLevels = new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetByIdsAsync(exitEntry.FilterByKeys)).Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                else if (PeopleFilterType == PeopleFilterType.BadgeType && exitEntry.FilterByKeys.Any())
                    BadgeTypes = new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetByIdsAsync(exitEntry.FilterByKeys)).Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());

                // Set for a saved job whose metadata has no filter keys, which lets HasErrors
                // accept an empty person filter.
                ShowPeopleFilters = !exitEntry.FilterByKeys.Any() && ScheduledReportItemViewModel?.CronJob?.Key != null;
                // An empty reader key list yields an empty collection without a server call.
                InReaders = exitEntry.InReaders.Any() ? new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetByIdsAsync(exitEntry.InReaders)).Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>()) : new ObservableCollection<AssociationViewModel>();
                OutReaders = exitEntry.OutReaders.Any() ? new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetByIdsAsync(exitEntry.OutReaders)).Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>()) : new ObservableCollection<AssociationViewModel>();
            }
        }

        public override void RunReport()
        {
            // The document key joins an empty GUID string and the folder key. The factory builds
            // the report view from the current ReportItem, using the schedule's common name as the
            // title.
            Messenger.Default.Send(new ShowDocumentRequest() {
                Key = Guid.Empty.ToString() + Folder.Key,
                ViewModelFactory = async () =>
                {
                    return await EntryExitReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ReportItem.GetType(), ScheduledReportItemViewModel.CommonName);
                }
            });
        }

        public override void SetScheduledReportData()
        {
            // FilterBy maps AccessLevels and Person directly; any other type is stored as
            // BadgeType.
            var exitEntry = new EntryAndExitMetadata()
            {
                FilterBy = PeopleFilterType == PeopleFilterType.AccessLevels ? EntryAndExitFilters.AccessLevels : PeopleFilterType == PeopleFilterType.Person ? EntryAndExitFilters.Person : EntryAndExitFilters.BadgeType
            };
            // Entries with a null item or key are skipped, so the stored keys can be fewer than
            // the listed entries.
            exitEntry.FilterByKeys = PeopleFilterType == PeopleFilterType.Person ? AssignedPeople?.Where(y => y.Item?.Key != null).Select(x => x.Item.Key).ToArray() : PeopleFilterType == PeopleFilterType.AccessLevels ? AccessLevels?.Where(y => y.Item?.Key != null).Select(x => x.Item.Key).ToArray() : BadgeTypes?.Where(y => y.Item?.Key != null).Select(x => x.Item.Key).ToArray();
            exitEntry.DateFilterBy = EntryExitReport == EntryExitReport.ThisWeek ? EntryAndExitDateFilters.ThisWeek : EntryAndExitDateFilters.LastWeek;
            
            exitEntry.InReaders = InReaders.Select(x => x.Item.Key).ToArray();
            exitEntry.OutReaders = OutReaders.Select(x => x.Item.Key).ToArray();
            // EndDate is six days after the Monday-based StartOfWeek value. For example, if that
            // start is a Monday, EndDate is the Sunday of the same week. Both dates stay null when
            // no day is chosen.
            exitEntry.EndDate = DayInWeek == null ? null : ObjectPersistence.StartOfWeek(DayInWeek.GetValueOrDefault(), DayOfWeek.Monday).AddDays(6);
            exitEntry.StartDate = DayInWeek == null ? null : ObjectPersistence.StartOfWeek(DayInWeek.GetValueOrDefault(), DayOfWeek.Monday);
            exitEntry.IncludeChildFolders = SpanScope;
            exitEntry.HidePersonalInfo = HidePersonDetails; 
            
            // Replaces ReportItem, so Export and RunReport afterwards read these values.
            ReportItem = exitEntry;

            // The assembly file name here is what GetJobDefinition searches for.
            JobDefinition = new JobDefinitionInfo()
            {
                AssemblyFileName = "EntryAndExit.dll",
                CommonName = "EntryAndExitReport",
                Monikers = new MonikerItem[]
                {
                               new MonikerItem()
                               {
                                    Namespace = "Lanmerel.JobDefinitions",
                                    Nickname = "EntryAndExitReport"
                               }
                }
            };
        }

        protected override async Task Initialize()
        {
            // Custom forms are loaded for every dialog; saved fields are restored only when a
            // report item exists and the cron job has a key.
            CustomForms = await GlobalContext.LoadCustomForms(Folder);
            //Check for saved report to populate fields
            if (ReportItem != null && ScheduledReportItemViewModel.CronJob.Key != null)
            {
                // Must run before the async load, which depends on the PeopleFilterType restored
                // here.
                LoadScheduledReportData();
                await LoadScheduledReportDataAsync();
                //set recipients to send report to
                await ScheduledReportItemViewModel.LoadRecipients();
            }
        }

        #endregion Methods

        #region Binding Properties

        /// <summary>Person type</summary>
        public virtual PeopleFilterType PeopleFilterType { get; set; }

        /// <summary>
        /// Start date
        /// </summary>
        public virtual DateTime? StartDate { get; set; }

        /// <summary>
        /// End date
        /// </summary>
        public virtual DateTime? EndDate { get; set; }

        /// <summary>
        /// Day in the week to report on
        /// </summary>
        public virtual DateTime? DayInWeek
        {
            get { return GetProperty(() => DayInWeek); }
            // SelectedWeek is computed from DayInWeek, so its change is raised along with it.
            set { SetProperty(() => DayInWeek, value); RaisePropertyChanged(() => SelectedWeek); }
        }

        /// <summary>
        /// Is enabled
        /// </summary>
        public virtual bool ShowPeopleFilters
        {
            get { return GetProperty(() => ShowPeopleFilters); }
            set { SetProperty(() => ShowPeopleFilters, value); }
        }

        /// <summary>
        /// Display the range of days in the week that will be run
        /// </summary>
        public virtual string SelectedWeek
        {
            get
            {
                // Empty when no day is chosen; otherwise it shows the same start-to-plus-six-days
                // range that SetScheduledReportData stores.
                return DayInWeek == null ? "" :
                        ObjectPersistence.StartOfWeek(DayInWeek.GetValueOrDefault(), DayOfWeek.Monday).ToShortDateString() + " - " +
                        ObjectPersistence.StartOfWeek(DayInWeek.GetValueOrDefault(), DayOfWeek.Monday).AddDays(6).ToShortDateString();
            }
        }

        #endregion Binding Properties
    }
}
