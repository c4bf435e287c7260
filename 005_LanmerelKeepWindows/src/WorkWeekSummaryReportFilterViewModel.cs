/*
 * Backs the filter form for the work week summary report, which can be run at once, exported or
 * saved as a scheduled job. The constructor decides from the optional job whether a new schedule
 * is started or an existing one is loaded. Initialize then restores the saved filters when there
 * is a job key: it sets the plain fields first, then the async load reads PeopleFilterType to
 * decide which keys to resolve. HasErrors gates the form. SetScheduledReportData turns the filter
 * state into the metadata and job definition that RunReport, Export and GetJobDefinition rely on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using Reports.ReportLogic;
using Newtonsoft.Json;
using PersonInfo = Lanmerel.Keep.WebApi.Model.PersonInfo;

namespace Lanmerel.Keep.Windows;


public class WorkWeekSummaryReportFilterViewModel : BaseReportFilterViewModel<WorkWeekSummaryMetadata, PeopleReportFilterView>
{

    /// <summary>
    /// Plain backing field with no change notification; the constructor sets it to true when a job
    /// key is present.
    /// </summary>
    private bool _isSaved;
    public virtual bool IsSaved
    {
        get { return _isSaved; }
        set { _isSaved = value; }
    }

    public virtual PeopleFilterType PeopleFilterType { get; set; }
    /// <summary>
    /// When true, HasErrors accepts empty people lists. The async load sets it when a saved job has
    /// no people filter keys.
    /// </summary>
    public virtual bool ShowPeopleFilters { get { return GetProperty(() => ShowPeopleFilters); } set { SetProperty(() => ShowPeopleFilters, value); } }
    public virtual EntryExitReport EntryExitReport { get; set; } = EntryExitReport.ThisWeek;
    public virtual ObservableCollection<AssociationViewModel> BadgeTypes { get; set; } = new ObservableCollection<AssociationViewModel>();
    public virtual ObservableCollection<AssociationViewModel> AccessLevels { get; set; } = new ObservableCollection<AssociationViewModel>();
    public virtual ObservableCollection<AssociationViewModel> AssignedPeople { get; set; } = new ObservableCollection<AssociationViewModel>();
    public virtual ObservableCollection<AssociationViewModel> InReaders { get; set; } = new ObservableCollection<AssociationViewModel>();
    public virtual ObservableCollection<AssociationViewModel> OutReaders { get; set; } = new ObservableCollection<AssociationViewModel>();
    public virtual DateTime? StartDate { get; set; } = null;
    public virtual DateTime? EndDate { get; set; } = null;
    public virtual DateTime? DayInWeek
    {
        get { return GetProperty(() => DayInWeek); }
        // SelectedWeek is computed from DayInWeek, so its change is raised here as well, or bound
        // text would stay stale.
        set { SetProperty(() => DayInWeek, value); RaisePropertyChanged(() => SelectedWeek); }
    }

    public virtual string SelectedWeek
    {
        get
        {
            if (!DayInWeek.HasValue) return "";
            // Shows seven days: the date that StartOfWeek returns for Monday, then that date plus
            // six days. With no day chosen it shows an empty string.
            return DayInWeek?.StartOfWeek(DayOfWeek.Monday).ToShortDateString() + " - " + DayInWeek?.StartOfWeek(DayOfWeek.Monday).AddDays(6).ToShortDateString();
        }
    }



    public WorkWeekSummaryReportFilterViewModel(WorkWeekSummaryMetadata item, bool showSpanScope,  FolderInfo folder, PersonInfo person, CronJobInfo Job)
    {
        Folder = folder;
        ReportItem = item;
        // Scheduling is offered only when the folder is an InstanceInfo.
        CanSchedule = Folder is InstanceInfo ? true : false;
        IsSaved = (Job?.Key != null) ? true : false;

        // Folder must not be null here. A missing job or job key adds nothing, so a new report's
        // key is just the folder key.
        Key = Folder.Key + Job?.Key;

        // Span scope also needs the caller's request and an enterprise instance.
        if (showSpanScope && Folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder))
        {
            // Span scope is offered only when this folder is its own instance scope;
            // SingleOrDefault throws if the folder has more than one InstanceScope link; a
            // missing link leaves span scope off.
            if (folder.Key == folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey)
            {
                ShowSpanScope = true;
                SpanScope = true;
            }
        }

        // A new report gets a daily schedule at the current hour and minute. For example, at 14:05
        // Hours is "14" and Minutes is "5", and the time is also passed as a DateTime with a
        // placeholder date part. DayInWeek starts at today, so the current week is selected.
        if (Job == null)
        {
            ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
            ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new CronExpressionViewModel
            {
                DayOfMonth = "*/1",
                Month = "*",
                DayOfWeek = "*",
                Hours = DateTime.Now.Hour.ToString(),
                Minutes = DateTime.Now.Minute.ToString()
            }, new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0));


            DayInWeek = DateTime.Now;
        }
        else
        {
            // An existing job is loaded with no person and no cron expression; its own settings
            // are used instead.
            ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
            ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null);
        }

        SetCaption(Resources.New + " " + Resources.Work_Week_Summary_Report);
    }

    /// <summary>
    /// ViewModelSource builds a generated subclass of this type, so the virtual properties can
    /// notify the view. Folder is set again on that instance. No work is awaited, so the task is
    /// already complete.
    /// </summary>
    public static Task<WorkWeekSummaryReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, WorkWeekSummaryMetadata item,
        bool showSpanScope = false, CronJobInfo job = null)
    {
        var viewModel = ViewModelSource.Create<WorkWeekSummaryReportFilterViewModel>(() => new WorkWeekSummaryReportFilterViewModel(item, showSpanScope, folder, person, job));
        viewModel.Folder = folder;

        return Task.FromResult(viewModel);
    }

    /// <summary>
    /// Finds the server's job definition by the same assembly file name that SetScheduledReportData
    /// writes. SingleOrDefault returns null when there is no match and throws when there are
    /// several matches. Non-instance folders always get null.
    /// </summary>
    public override async Task<JobDefinitionInfo> GetJobDefinition()
    {
        if (Folder is InstanceInfo instance)
        {
            var jobDefinitions = await GlobalContext.Client.GetJobDefinitionsAsync(instance);
            return jobDefinitions.SingleOrDefault(x => x.AssemblyFileName == "WorkWeekSummary.dll");
        }

        return null;
    }

    /// <summary>
    /// The checks run in order and stop at the first failure, so the user sees one problem at a
    /// time. A missing schedule name uses inline validation rather than a message box.
    /// </summary>
    public override bool HasErrors()
    {
        if (IsScheduledReport && string.IsNullOrWhiteSpace(ScheduledReportItemViewModel.CommonName))
        {
            Error = true;
            ErrorEvent.DoValidate();
            return true;
        }
        // All three people lists are checked, whatever the PeopleFilterType is, so a leftover
        // entry in another list also passes this check.
        if (!AssignedPeople.Any() && !AccessLevels.Any() && !BadgeTypes.Any() && !ShowPeopleFilters)
        {
            DXMessageBox.Show(Resources.No_Person_Filter, Resources.Error, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
            return true;
        }

        if (!DayInWeek.HasValue)
        {
            DXMessageBox.Show(Resources.Day_in_week_empty, Resources.Error, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
            return true;
        }

        if (!InReaders.Any())
        {
            DXMessageBox.Show(Resources.No_In_Reader_Filter, Resources.Error, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
            return true;
        }

        if (!OutReaders.Any())
        {
            DXMessageBox.Show(Resources.No_Out_Reader_Filter, Resources.Error, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Copies the stored metadata back into the form without any server calls. This must run before
    /// LoadScheduledReportDataAsync, which reads the PeopleFilterType set here.
    /// </summary>
    public override void LoadScheduledReportData()
    {
        if (ReportItem is not WorkWeekSummaryMetadata workWeek) return;

        SpanScope = workWeek.IncludeChildFolders;
        HidePersonDetails = workWeek.HidePersonalInfo;
        StartDate = workWeek.ReportDate;
        // EndDate is the end of the Sunday-based week that contains the report date, which is six
        // days after that Sunday.
        EndDate = workWeek.ReportDate?.StartOfWeek(DayOfWeek.Sunday).AddDays(6);
        EntryExitReport = workWeek.DateFilterBy == WorkWeekSummaryDateFilters.ThisWeek ?
            EntryExitReport.ThisWeek : EntryExitReport.AnyTime;
        // Badge types and access levels map directly; any other FilterBy value falls back to
        // Person.
        PeopleFilterType = workWeek.FilterBy == WorkWeekSummaryFilters.BadgeTypes ? PeopleFilterType.BadgeType :
            workWeek.FilterBy == WorkWeekSummaryFilters.AccessLevels ? PeopleFilterType.AccessLevels : PeopleFilterType.Person;
        // Set last through DayInWeek so that SelectedWeek is refreshed.
        DayInWeek = workWeek.ReportDate;
    }

    /// <summary>
    /// Resolves the stored keys into display items from the server. Only the list that matches
    /// PeopleFilterType is fetched and replaced, and an empty key array skips the request.
    /// </summary>
    public async Task LoadScheduledReportDataAsync()
    {
        if (ReportItem is not WorkWeekSummaryMetadata workWeek) return;

        if (PeopleFilterType == PeopleFilterType.Person && workWeek.FilterByKeys.Any())
        {
            var filteredPeople = await GlobalContext.Client.GetByIdsAsync(workWeek.FilterByKeys);
            AssignedPeople = new ObservableCollection<AssociationViewModel>
                (filteredPeople.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
        }
        else if (PeopleFilterType == PeopleFilterType.AccessLevels && workWeek.FilterByKeys.Any())
        {
            var accessLevels = await GlobalContext.Client.GetByIdsAsync(workWeek.FilterByKeys);
            AccessLevels = new ObservableCollection<AssociationViewModel>
                (accessLevels.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
        }
        else if (PeopleFilterType == PeopleFilterType.BadgeType && workWeek.FilterByKeys.Any())
        {
            var badgeTypes = await GlobalContext.Client.GetByIdsAsync(workWeek.FilterByKeys);
            BadgeTypes = new ObservableCollection<AssociationViewModel>
                (badgeTypes.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
        }

        // True only for a saved job whose metadata has no people keys, which lets HasErrors pass
        // with all people lists empty.
        ShowPeopleFilters = !workWeek.FilterByKeys.Any() && ScheduledReportItemViewModel?.CronJob?.Key != null;

        // Each reader list is replaced, with an empty collection when the job stored no keys, so
        // no request is made for it.
        InReaders = workWeek.InReaders.Any() ?
            new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetByIdsAsync(workWeek.InReaders)).Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>()) : new ObservableCollection<AssociationViewModel>();
        OutReaders = workWeek.OutReaders.Any() ?
            new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetByIdsAsync(workWeek.OutReaders)).Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>()) : new ObservableCollection<AssociationViewModel>();
    }

    public override void RunReport()
    {
        // The report view model is built only when the document service calls the factory. It
        // receives the current ReportItem and the schedule's name.
        Messenger.Default.Send(new ShowDocumentRequest
        {
            Key = new Guid().ToString() + Folder.Key,
            ViewModelFactory = async () => await WorkWeekSummaryReportViewModel.Create(Folder, new Lanmerel.Keep.WebApi.Model.GenericInfo(), ReportItem,
                ReportItem.GetType(), ScheduledReportItemViewModel.CommonName)
        });
    }

    /// <summary>
    /// Rebuilds ReportItem from the current form state. Only the list selected by PeopleFilterType
    /// supplies FilterByKeys, and entries without an item or key are dropped from it. The other two
    /// lists are not saved.
    /// </summary>
    public override void SetScheduledReportData()
    {
        var report = new WorkWeekSummaryMetadata
        {
            FilterBy = PeopleFilterType == PeopleFilterType.Person ? WorkWeekSummaryFilters.Person :
                        PeopleFilterType == PeopleFilterType.AccessLevels ? WorkWeekSummaryFilters.AccessLevels : WorkWeekSummaryFilters.BadgeTypes,
            FilterByKeys = PeopleFilterType == PeopleFilterType.Person ? AssignedPeople?.Where(y => y.Item?.Key != null).Select(x => x.Item.Key).ToArray() :
                        PeopleFilterType == PeopleFilterType.AccessLevels ? AccessLevels?.Where(y => y.Item?.Key != null).Select(x => x.Item.Key).ToArray() : BadgeTypes?.Where(y => y.Item?.Key != null).Select(x => x.Item.Key).ToArray(),
            DateFilterBy = EntryExitReport == EntryExitReport.ThisWeek ? WorkWeekSummaryDateFilters.ThisWeek : WorkWeekSummaryDateFilters.AnyTime,
            InReaders = InReaders.Select(x => x.Item.Key).ToArray(),
            OutReaders = OutReaders.Select(x => x.Item.Key).ToArray(),
            ReportDate = DayInWeek,
            IncludeChildFolders = SpanScope,
            HidePersonalInfo = HidePersonDetails
        };

        ReportItem = report;

        // The assembly file name must match the one GetJobDefinition looks up.
        JobDefinition = new JobDefinitionInfo()
        {
            AssemblyFileName = "WorkWeekSummary.dll",
            CommonName = "WorkWeekSummaryReport",
            Monikers = new MonikerItem[]
                {
                    new MonikerItem()
                    {
                        Namespace = "Lanmerel.JobDefinitions",
                        Nickname = "WorkWeekSummaryReport"
                    }
                }
        };
    }

    /// <summary>
    /// Custom forms are always loaded. Saved filters and recipients are restored only when the
    /// schedule has a job key, in sync, async, then recipients order.
    /// </summary>
    protected override async Task Initialize()
    {
        CustomForms = await GlobalContext.LoadCustomForms(Folder);
        if (ReportItem != null && ScheduledReportItemViewModel.CronJob.Key != null)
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
            // Picks the list for the current filter type; Person and any other value use
            // AssignedPeople.
            var people = PeopleFilterType == PeopleFilterType.AccessLevels ? AccessLevels : PeopleFilterType == PeopleFilterType.BadgeType ? BadgeTypes : AssignedPeople;
            var converted = await GlobalContext.ConvertPersonFilters(PeopleFilterType, people, Folder);
            // A separate client is created from the shared client's base address and token for the
            // report logic.
            var logic = new WorkWeekReportSummaryLogic(
                new Lanmerel.Keep.WebApi.Wrapper.Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "Events", Folder);
            // Access-granted event keys that are not available are skipped, so this array holds
            // zero, one or two keys.
            var accessFilters = new[] { GlobalContext.IntegrationServiceAccessGranted?.Key, GlobalContext.AccessGrantedEventType?.Key }.Where(x => x != null).ToArray();
            // The date range comes from ReportItem.ReportDate, not from DayInWeek, and starts at
            // that exact date. For example, a stored Wednesday gives Wednesday through the next
            // Tuesday. With no date, the range is the Sunday-based start of today's week plus six
            // days.
            var res = logic.CreateWorkWeekSummaryReportPerams(HidePersonDetails, SpanScope, converted,
                InReaders.Select(x => x.Item.Key).ToArray(), OutReaders.Select(x => x.Item.Key).ToArray(), accessFilters,
                new Tuple<DateTime, DateTime>(ReportItem.ReportDate ?? DateTime.Today.StartOfWeek(DayOfWeek.Sunday), ReportItem.ReportDate?.AddDays(6) ?? DateTime.Today.StartOfWeek(DayOfWeek.Sunday).AddDays(6)));

            List<object> loaded = await logic.LoadData(res, true);
            await GlobalContext.UnLoadedExport(loaded, ReportName ?? Resources.Work_Week_Summary_Report);
            Exporting = false;
        }
        catch (Exception ex)
        {
            // Exporting is cleared on both paths, so a failure does not leave the form stuck in
            // the exporting state. The text shown comes from HandleException.
            Exporting = false;
            DXMessageBox.Show(GlobalContext.HandleException(ex, "WorkWeekSummaryReportFilterViewModel", "Export"),
                                 Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }
    }
}
