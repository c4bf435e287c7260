/*
 * Backs the filter form for an access request report: it gathers date, people, reader and
 * event-type choices and can run the report in a document window, export its data, or turn the
 * choices into a scheduled job. The constructor fixes folder, key and schedule state, and
 * Initialize loads event types and custom forms. For a saved job, Initialize then copies the
 * stored AccessRequestMetadata into the properties, first synchronously and then by fetching the
 * assigned items by key. SetScheduledReportData works the other way, building a fresh ReportItem
 * and JobDefinition from the properties. RunReport, Export and GetDateRange read their settings
 * from ReportItem, so they reflect whatever ReportItem holds at that moment.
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
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Reports;
using Reports.ReportLogic;
using IMessenger = DevExpress.Mvvm.IMessenger;

namespace Lanmerel.Keep.Windows;

public class AccessRequestReportFilterViewModel : BaseReportFilterViewModel<AccessRequestMetadata, PeopleReportFilterView>
{
    /// <summary>
    /// Properties are virtual so that ViewModelSource.Create in Create can generate a POCO subclass
    /// that raises change notifications for them.
    /// </summary>
    public virtual bool IsSaved { get; set; }
    /// <summary>
    /// Holds the values 0, 1 or 2 cast from the stored filter: None gives 0, StartAndEnd gives 2,
    /// and any other value gives 1.
    /// </summary>
    public virtual DateTimeFilterType DateTimeFilter { get; set; }
    public virtual PeopleFilterType PeopleFilterType { get; set; }
    public virtual DateTime? StartDate { get; set; }
    public virtual DateTime? EndDate { get; set; }

    /// <summary>
    /// EventTypes is the full list offered for selection, filled by LoadEventTypes.
    /// AssignedEventTypes holds the chosen subset, matched back to EventTypes by item key when a
    /// saved job loads.
    /// </summary>
    public virtual ObservableCollection<AssociationViewModel> EventTypes { get; set; } = new(); 
    public virtual ObservableCollection <AssociationViewModel> AssignedEventTypes { get; set; } = new();
    public virtual ObservableCollection<AssociationViewModel> AssignedReaders { get; set; } = new();
    public virtual ObservableCollection<AssociationViewModel> BadgeTypes { get; set; } = new();
    public virtual ObservableCollection<AssociationViewModel> AccessLevels { get; set; } = new();
    public virtual ObservableCollection<AssociationViewModel> AssignedPeople { get; set; } = new();
    

    public AccessRequestReportFilterViewModel(AccessRequestMetadata item, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
    {
        Folder      = folder;
        ReportItem  = item;
        // Scheduling is offered only when the folder is an instance.
        CanSchedule = Folder is InstanceInfo;
        IsSaved = Job?.Key != null;
        // The job key is appended to the folder key, so different saved jobs in one folder get
        // different keys. For a new report, Job is null and only the folder key contributes.
        Key         = folder.Key + Job?.Key;

        // The span-scope option appears only when the caller asks for it, the folder is an
        // enterprise instance, and its "InstanceScope" link points back to the folder itself.
        // SingleOrDefault throws if there is more than one such link.
        if (showSpanScope && Folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder))
        {
            var linkItem = Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope");
            if (linkItem != null && Folder.Key == linkItem.LinkedObjectKey)
            {
                ShowSpanScope = true;
                SpanScope = true;
            }
        }

        if (Job == null)
        {
            // A new report gets a default cron of every day at the current hour and minute. The
            // accompanying DateTime is built on 1 January of year 1 with that hour and minute and
            // zero seconds.
            ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
            ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new CronExpressionViewModel
            {
                DayOfMonth = "*/1",
                Month = "*",
                DayOfWeek = "*",
                Hours = DateTime.Now.Hour.ToString(),
                Minutes = DateTime.Now.Minute.ToString()
            }, new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0));
        }
        else
        {
            ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
            // An existing job is loaded with its own stored schedule instead of the defaults.
            ScheduledReportItemViewModel.LoadScheduledReport(false, Job);
        }

        SetCaption(Properties.Resources.New + " " + Properties.Resources.Access_Request_Report);
    }

    public static Task<AccessRequestReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, AccessRequestMetadata item, bool showSpanScope = false, CronJobInfo job = null)
    {
        // The factory runs the constructor inside a generated subclass. The returned task is
        // already complete because no asynchronous work happens here.
        var vm = ViewModelSource.Create(() => new AccessRequestReportFilterViewModel(item, showSpanScope, folder, person, job));
        vm.Folder = folder;

        return Task.FromResult(vm);
    }
    public override async Task<JobDefinitionInfo> GetJobDefinition()
    {
        // Only instance folders have job definitions. SingleOrDefault matches the assembly name
        // that SetScheduledReportData writes, returns null if there is no match, and throws if the
        // name appears twice.
        if (Folder is InstanceInfo instance)
        {
            var jobDefinitions = await GlobalContext.Client.GetJobDefinitionsAsync(instance).ConfigureAwait(true);
            return jobDefinitions.SingleOrDefault(x => x.AssemblyFileName == "AccessRequest.dll");
        }
        return null;
    }
    
    /// <summary>
    /// Checks run in order and stop at the first failure: a scheduled report needs a common name,
    /// AssignedReaders must not be null, and at least one event type must be assigned. An empty
    /// reader collection passes the second check.
    /// </summary>
    public override bool HasErrors()
    {   
        if (IsScheduledReport && string.IsNullOrWhiteSpace(ScheduledReportItemViewModel.CommonName))
        {
            Error = true;
            ErrorEvent.DoValidate();

            return true;
        }

        if (AssignedReaders == null)
        {
            DXMessageBox.Show(Properties.Resources.No_readers_filtered, Properties.Resources.Error,
                MessageBoxButton.OKCancel, MessageBoxImage.Error);
            return true;
        }
        
        if (!AssignedEventTypes.Any())
        {
            DXMessageBox.Show(Properties.Resources.No_event_types_filtered, Properties.Resources.Error,
                MessageBoxButton.OKCancel, MessageBoxImage.Error);
            return true;
        }
        
        return false;
    }

    public override void LoadScheduledReportData()
    {
        // Maps the stored metadata back onto the form. CustomFormKey is looked up by
        // ApplicationName in CustomForms, so Initialize must load the forms before this runs.
        var scheduleReportItem = ReportItem;
        if (scheduleReportItem != null)
        {
            TimeSpanCustomForms     = scheduleReportItem.CustomFormTimeFrame;
            StartDate               = scheduleReportItem.StartDateTime;
            EndDate                 = scheduleReportItem.EndDateTime;
            TimeSpan                = scheduleReportItem.TimeFrame;
            DateTimeFilter          = (DateTimeFilterType)(scheduleReportItem.DateTimeFilterBy == AccessRequestDateTimeFilters.None ? 0:scheduleReportItem.DateTimeFilterBy == AccessRequestDateTimeFilters.StartAndEnd? 2: 1);
            CustomFormKey           = CustomForms?.SingleOrDefault(x => x.ApplicationName == scheduleReportItem.CustomForm)?.Key;
            CustomFormProperty      = (CustomForm != null && scheduleReportItem.CustomFormProperty != null ? CustomFormProperties.SingleOrDefault(x => x.Property == scheduleReportItem.CustomFormProperty):null);
            CustomFormDateTimeFilterType = (DateTimeFilterType)(scheduleReportItem.CustomFormDateFilterType == CustomFormDateFilter.Range ? 1 : 0);
            // Only AccessLevels and BadgeType map to their own filter types. Every other stored
            // value falls through to People.
            PeopleFilterType        = scheduleReportItem.FilterBy == AccessRequestFilters.AccessLevels ? PeopleFilterType.AccessLevels : scheduleReportItem.FilterBy == AccessRequestFilters.BadgeType ? PeopleFilterType.BadgeType : PeopleFilterType.People;
            DateTimeFilter          = (DateTimeFilterType)(scheduleReportItem.DateTimeFilterBy == AccessRequestDateTimeFilters.None ? 0:scheduleReportItem.DateTimeFilterBy == AccessRequestDateTimeFilters.StartAndEnd? 2: 1);
            SpanScope               = scheduleReportItem.IncludeChildFolders;
            HidePersonDetails       = scheduleReportItem.HidePersonalInfo;
        }
    }

    /// <summary>
    /// Must run after LoadScheduledReportData, because it branches on the PeopleFilterType set
    /// there. Only the collection matching that filter type is fetched and replaced; the other two
    /// stay as they were.
    /// </summary>
    public async Task LoadScheduledReportDataAsync()
    {
        var scheduleReportItem = ReportItem;
        if (scheduleReportItem != null)
        {
            if (PeopleFilterType == PeopleFilterType.People && scheduleReportItem.FilterByKeys.Any())
            {
                var filters = await GlobalContext.Client.GetByIdsAsync(scheduleReportItem.FilterByKeys);
                AssignedPeople        = new ObservableCollection<AssociationViewModel>(filters.Select(x => new AssociationViewModel(x, true))?.ToList() ??  new List<AssociationViewModel>());
            } 
            else if (PeopleFilterType == PeopleFilterType.AccessLevels && scheduleReportItem.FilterByKeys.Any())
            {
                var filters = await GlobalContext.Client.GetByIdsAsync(scheduleReportItem.FilterByKeys);
                AccessLevels        = new ObservableCollection<AssociationViewModel>(filters.Select(x => new AssociationViewModel(x, true))?.ToList() ??  new List<AssociationViewModel>());
            }
            else if (PeopleFilterType == PeopleFilterType.BadgeType && scheduleReportItem.FilterByKeys.Any())
            {
                var filters = await GlobalContext.Client.GetByIdsAsync(scheduleReportItem.FilterByKeys);
                BadgeTypes        = new ObservableCollection<AssociationViewModel>(filters.Select(x => new AssociationViewModel(x, true))?.ToList() ??  new List<AssociationViewModel>());
            }

            // Readers are fetched from the server only when the stored key array is non-empty.
            // Otherwise the result is an empty collection.
            AssignedReaders     = scheduleReportItem.Readers != null && scheduleReportItem.Readers.Length != 0? new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetByIdsAsync(scheduleReportItem.Readers)).Select(x => new AssociationViewModel(x, true))?.ToList() ??  new List<AssociationViewModel>()) : new ObservableCollection<AssociationViewModel>();
            // Event types are picked from the already loaded EventTypes by key, so stored keys
            // with no match in that list are silently dropped.
            AssignedEventTypes  = scheduleReportItem.EventTypes != null? new ObservableCollection<AssociationViewModel>(EventTypes.Where(x => scheduleReportItem.EventTypes.Any(y => y == x.Item.Key))) : new ObservableCollection<AssociationViewModel>();
        }
    }
    
    public override void RunReport()
    {
        // The document key is the empty GUID's text followed by the folder key. The report view
        // model is created only when the factory is invoked, using ReportItem and the schedule's
        // common name at that moment.
        Messenger.Default.Send(new ShowDocumentRequest
        {
            Key = Guid.Empty.ToString() + Folder.Key,
            ViewModelFactory = async () => await AccessRequestReportViewModel.Create(Folder, new GenericInfo(), ReportItem,ReportItem.GetType(), ScheduledReportItemViewModel.CommonName)
        });
    }

    public override void SetScheduledReportData()
    {
        // Replaces ReportItem entirely. FilterByKeys comes only from the collection that matches
        // PeopleFilterType, skipping entries without a key. Readers and event types drop entries
        // whose Item is null. A custom-form filter of TimeFrame or DateRange is stored as Range,
        // and anything else as AllDates.
        ReportItem = new AccessRequestMetadata
        {
            DateTimeFilterBy = DateTimeFilter == DateTimeFilterType.None ? AccessRequestDateTimeFilters.None : DateTimeFilter == DateTimeFilterType.TimeFrame ? AccessRequestDateTimeFilters.TimeFrame : AccessRequestDateTimeFilters.StartAndEnd,
            CustomFormDateFilterType = (CustomFormDateTimeFilterType == DateTimeFilterType.TimeFrame || CustomFormDateTimeFilterType == DateTimeFilterType.DateRange) ? CustomFormDateFilter.Range : CustomFormDateFilter.AllDates,
            TimeFrame           = TimeSpan,
            CustomFormTimeFrame = TimeSpanCustomForms,
            StartDateTime       = StartDate,
            EndDateTime         = EndDate,
            CustomForm          = CustomForm?.ApplicationName,
            CustomFormProperty  = CustomFormProperty?.Property,
            IncludeChildFolders = SpanScope,
            FilterBy            = PeopleFilterType == PeopleFilterType.People ? AccessRequestFilters.Person : PeopleFilterType == PeopleFilterType.AccessLevels ? AccessRequestFilters.AccessLevels : AccessRequestFilters.BadgeType,
            FilterByKeys        = PeopleFilterType == PeopleFilterType.People ?  AssignedPeople?.Where(x => x.Item?.Key != null).Select(x => x.Item.Key).ToArray(): PeopleFilterType == PeopleFilterType.AccessLevels? AccessLevels?.Where(x => x.Item?.Key != null).Select(x => x.Item.Key).ToArray() : BadgeTypes?.Where(x => x.Item?.Key != null).Select(x => x.Item.Key).ToArray(),
            Readers             = AssignedReaders.Where(x => x.Item != null).Select(x => x.Item?.Key).ToArray(),
            EventTypes          = AssignedEventTypes.Where(x => x.Item != null).Select(x => x.Item?.Key).ToArray(),
            HidePersonalInfo    = HidePersonDetails
        };

        // AssemblyFileName must equal the name GetJobDefinition searches for, or a saved job
        // cannot find its definition.
        JobDefinition = new JobDefinitionInfo
        {
            AssemblyFileName = "AccessRequest.dll",
            CommonName       = "AccessRequestReport",
            Monikers = new[]
            {
                new MonikerItem
                {
                    Namespace = "Lanmerel.JobDefinitions",
                    Nickname  = "AccessRequestReport"
                }
            }
        };
    }

    protected override async Task Initialize()
    {
         // Order matters: event types must exist before assigned event types are matched, and
         // custom forms before CustomFormKey is resolved. Stored settings load only when the
         // schedule belongs to an existing job, that is, when its cron job key is set.
         LoadEventTypes();
         
         CustomForms = await GlobalContext.LoadCustomForms(Folder);

         if (ReportItem != null && ScheduledReportItemViewModel.CronJob.Key != null)
         {
             LoadScheduledReportData();
             await LoadScheduledReportDataAsync();
             await  ScheduledReportItemViewModel.LoadRecipients();
         }
    }

    private void LoadEventTypes()
    {
        try
        {
            // Adds four fixed event types. Any names shared by more than one entry get the common
            // name of the item's "App" link appended in parentheses, and the list is then replaced
            // by a copy sorted by name.
            EventTypes.Add(new AssociationViewModel(GlobalContext.AccessDeniedEventType, true));
            EventTypes.Add(new AssociationViewModel(GlobalContext.AccessGrantedEventType, true));
            EventTypes.Add(new AssociationViewModel(GlobalContext.IntegrationServiceAccessGranted, true));
            EventTypes.Add(new AssociationViewModel(GlobalContext.IntegrationServiceAccessDenied, true));

            foreach (var item in EventTypes.Where(x => x != null).GroupBy(x => x?.CommonName).Where(x => x.Count() > 1)
                         .SelectMany(x => x))
            {
                // Single throws unless the item has exactly one "App" link. That exception is
                // caught below, leaving EventTypes filled but neither renamed in full nor sorted.
                item.CommonName = item.CommonName + " (" +
                                  item.Item.ObjectLinks
                                      .Single(y => y.Relation == "App").CommonName + ")";
            }

            EventTypes = new ObservableCollection<AssociationViewModel>(EventTypes.OrderBy(x => x.CommonName));
        }
        catch (Exception e)
        {
            GlobalContext.HandleException(e, nameof(AccessRequestReportFilterViewModel), nameof(LoadEventTypes));
        }
    }
    
    private Tuple<DateTime, DateTime> GetDateRange()
    {
        var item = ReportItem;
        // For a TimeFrame filter, a DateTimeFilter is fed the stored timeframe text so it can work
        // out absolute start and end values. Any other filter uses the stored dates, with a
        // missing start becoming DateTime.MinValue and a missing end becoming DateTime.MaxValue.
        if (item != null && item.DateTimeFilterBy != AccessRequestDateTimeFilters.None && item.DateTimeFilterBy == AccessRequestDateTimeFilters.TimeFrame)
        {
            var dateTimeFilter = new DateTimeFilter()
            {
                DateTimeFilterType = DateTimeFilterType.TimeFrame,
                TimeFrameString    = item.TimeFrame
            };
            dateTimeFilter.TimeFrame.Text = item.TimeFrame;

            return new Tuple<DateTime, DateTime>(dateTimeFilter.StartDate.Value, dateTimeFilter.EndDate.Value);
        }

        return new Tuple<DateTime, DateTime>(item.StartDateTime ?? DateTime.MinValue,
            item.EndDateTime ?? DateTime.MaxValue);
    }

    public override async Task Export()
    {
        try
        {
            // Exporting is set back to false on both the success path and the error path.
            Exporting = true;
            var reportLogic = new AccessRequestReportLogic(
                new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "Events", Folder);
            
            // People filters are converted from whichever collection matches PeopleFilterType.
            // Event types come from the form's current selection, while readers, flags and the
            // date mode come from ReportItem; the date mode uses the same 0, 1 and 2 mapping as
            // DateTimeFilter.
            var people = await GlobalContext.ConvertPersonFilters(PeopleFilterType, PeopleFilterType == PeopleFilterType.AccessLevels ? AccessLevels : PeopleFilterType == PeopleFilterType.BadgeType ? BadgeTypes : AssignedPeople, Folder);
            var dateRange = GetDateRange();
            var item = reportLogic.CreateAccessRequestReportPerams(ReportItem.HidePersonalInfo, ReportItem.IncludeChildFolders, ReportItem.CustomForm != null, ReportItem.Readers, people,AssignedEventTypes.Select(x => x.Item.Key).ToArray(), ReportItem.DateTimeFilterBy == AccessRequestDateTimeFilters.None ? 0 : ReportItem.DateTimeFilterBy == AccessRequestDateTimeFilters.StartAndEnd ? 2 : 1, dateRange, TimeZoneInfo.Local,string.Empty, string.Empty,CustomFormProperty?.Property, CustomForm?.ApplicationName);

            List<object> data = await reportLogic.LoadData(item);

            await GlobalContext.UnLoadedExport(data, ReportName ?? Properties.Resources.Access_Request_Report);
            Exporting = false;
            reportLogic = null;
        }
        catch (Exception e)
        {
            Exporting = false;
            // Any failure is passed to HandleException, and the message it returns is shown to the
            // user.
            DXMessageBox.Show(GlobalContext.HandleException(e, nameof(AccessRequestReportFilterViewModel), nameof(Export)),Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
        }
    }
}
