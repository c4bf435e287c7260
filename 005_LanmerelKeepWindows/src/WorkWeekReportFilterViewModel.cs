/*
 * Backs the filter form for the advanced work-week report. It holds the chosen people filter, in
 * and out readers, week, rounding and unpaid-lunch settings, and converts them to and from
 * WorkWeekMetadata. For a saved job, Initialize runs LoadScheduledReportData and then
 * LoadScheduledReportDataAsync, which depends on the filter type the first one set, and then loads
 * recipients. SetScheduledReportData turns the form state back into a new ReportItem plus a fixed
 * job definition, and HasErrors rejects incomplete input. RunReport opens the report view from
 * ReportItem, while Export builds the report rows directly and passes them to the shared export
 * routine.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.JobRunner.Jobs;
using Reports.ReportLogic;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class WorkWeekReportFilterViewModel : BaseReportFilterViewModel<WorkWeekMetadata, PeopleReportFilterView>
    {
        /// <summary>
        /// Chooses which of AssignedPeople, AccessLevels or BadgeTypes supplies the filter keys on
        /// save and export. The other two collections are ignored.
        /// </summary>
        public virtual PeopleFilterType PeopleFilterType { get; set; }
        /// <summary>
        /// True when the constructor received a job whose key is not the default.
        /// </summary>
        public virtual bool IsSaved { get; set; }
        /// <summary>
        /// Saved as WorkWeekDateFilters.EntryExit when ThisWeek and as Transactions otherwise.
        /// Loading maps back the same way.
        /// </summary>
        public virtual EntryExitReport EntryExitReport { get; set; } = EntryExitReport.ThisWeek;
        public virtual TimeAdjusted RoundingValue { get; set; }
        public virtual int UnpaidLunch { get; set; }
        /// <summary>
        /// When true, HasErrors accepts all three people collections being empty;
        /// LoadScheduledReportDataAsync sets it for saved jobs with no filter keys.
        /// </summary>
        public virtual bool ShowPeopleFilters { get => GetProperty(() => ShowPeopleFilters); set => SetProperty(() => ShowPeopleFilters, value); }

        public virtual DateTime? StartDate { get; set; }
        public virtual DateTime? EndDate { get; set; }
        /// <summary>
        /// Also raises a change for SelectedWeek, because that label is computed from this value
        /// and has no setter of its own to notify.
        /// </summary>
        public virtual DateTime? DayInWeek { get => GetProperty(() => DayInWeek); set { SetProperty(() => DayInWeek, value); base.RaisePropertyChanged(() => SelectedWeek); } }
        /// <summary>
        /// Label running from the Monday-based start of the week holding DayInWeek to six days
        /// after that start. It is empty when DayInWeek is null.
        /// </summary>
        public virtual string SelectedWeek => DayInWeek != default ? $"{ObjectPersistence.StartOfWeek((DateTime)DayInWeek, DayOfWeek.Monday).ToShortDateString()} - {ObjectPersistence.StartOfWeek((DateTime)DayInWeek, DayOfWeek.Monday).AddDays(6).ToShortDateString()}" : "";

        public virtual ObservableCollection<AssociationViewModel> BadgeTypes { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AccessLevels { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedPeople { get; set; } = new ObservableCollection<AssociationViewModel>();


        /// <summary>
        /// In and out readers must each have at least one entry to pass HasErrors. Their item keys
        /// become the metadata's InReaders and OutReaders.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> InReaders { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> OutReaders { get; set; } = new ObservableCollection<AssociationViewModel>();


        /// <summary>
        /// Key combines the folder key with the job key when a job is given.
        /// </summary>
        public WorkWeekReportFilterViewModel(WorkWeekMetadata item, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = item;
            // Scheduling is offered only when the folder is an instance.
            CanSchedule = folder is InstanceInfo;
            IsSaved = Job?.Key != default;

            base.Key = folder.Key + Job?.Key;

            // Span scope is offered only when the folder is the instance named by its own
            // InstanceScope link. SingleOrDefault throws if more than one such link exists; none
            // leaves span scope off.
            if (showSpanScope && folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder) && folder.Key == folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey)
            {
                ShowSpanScope = true;
                SpanScope = true;
            }

            // A new report starts with a daily schedule at the current hour and minute, and its
            // week defaults to today. For example, at 14:35 Hours is "14", Minutes is "35", and
            // the time is carried in a DateTime on year 1.
            if (Job == default)
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(true,
                    null,
                    person,
                    new CronExpressionViewModel { DayOfMonth = "*/1", Month = "*", DayOfWeek = "*", Hours = DateTime.Now.Hour.ToString(), Minutes = DateTime.Now.Minute.ToString() },
                    new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0));
                DayInWeek = DateTime.Now;
            }
            else
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                // An existing job is loaded as it is. Its filter values are filled in later by
                // Initialize.
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null, null);
            }

            SetCaption($"{Properties.Resources.New} {Properties.Resources.Advanced_work_week_report}");
        }

        /// <summary>
        /// Builds the instance through ViewModelSource so the virtual properties get change
        /// notification. The work finishes synchronously, so the returned task is already complete.
        /// </summary>
        public static Task<WorkWeekReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, WorkWeekMetadata item, bool showSpanScope = false, CronJobInfo job = null)
        {
            var vm = ViewModelSource.Create(() => new WorkWeekReportFilterViewModel(item, showSpanScope, folder, person, job));
            vm.Folder = folder;
            return Task.FromResult(vm);
        }

        /// <summary>
        /// Only instance folders yield a job definition here. The one for WorkWeek.dll is picked,
        /// and SingleOrDefault throws if the instance lists more than one.
        /// </summary>
        public async override Task<JobDefinitionInfo> GetJobDefinition()
        {
            if (Folder is InstanceInfo instanceInfo)
            {
                return (await GlobalContext.Client.GetJobDefinitionsAsync(instanceInfo)).SingleOrDefault(x => x.AssemblyFileName == "WorkWeek.dll");
            }

            return null;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so the user sees one problem at a
        /// time. A missing schedule name flags the field through ErrorEvent instead of showing a
        /// message box.
        /// </summary>
        public override bool HasErrors()
        {

            if (IsScheduledReport && string.IsNullOrWhiteSpace(ScheduledReportItemViewModel.CommonName))
            {
                Error = true;
                ErrorEvent.DoValidate();
                return true;
            }

            // Passes when any people list has entries, or when ShowPeopleFilters is set for a
            // saved job that had no keys.
            if (!AssignedPeople.Any() && !AccessLevels.Any() && !BadgeTypes.Any() && !ShowPeopleFilters)
            {
                DXMessageBox.Show(Properties.Resources.No_Person_Filter, Properties.Resources.Error, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Error);
                return true;
            }

            if (DayInWeek == null)
            {
                DXMessageBox.Show(Properties.Resources.Day_in_week_empty, Properties.Resources.Error, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Error);
                return true;
            }

            if (!InReaders.Any())
            {
                DXMessageBox.Show(Properties.Resources.No_In_Reader_Filter, Properties.Resources.Error, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Error);
                return true;
            }

            if (!OutReaders.Any())
            {
                DXMessageBox.Show(Properties.Resources.No_Out_Reader_Filter, Properties.Resources.Error, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Error);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies saved metadata into the form. Values with no explicit match fall through to the
        /// last option: People for the filter and Exact for rounding.
        /// </summary>
        public override void LoadScheduledReportData()
        {
            if (ReportItem is WorkWeekMetadata workWeek)
            {
                SpanScope = workWeek.IncludeChildFolders;
                HidePersonDetails = workWeek.HidePersonalInfo;
                StartDate = workWeek.ReportDate;
                // The end date is six days after the Sunday-based start of the week holding
                // ReportDate, while SelectedWeek labels a Monday-based week.
                EndDate = workWeek.ReportDate == null ? (DateTime?)null : ObjectPersistence.StartOfWeek(workWeek.ReportDate.Value, DayOfWeek.Sunday).AddDays(6);
                EntryExitReport = workWeek.DateFilterBy == WorkWeekDateFilters.EntryExit ? EntryExitReport.ThisWeek : EntryExitReport.LastWeek;
                PeopleFilterType = workWeek.FilterBy == WorkWeekFilters.AccessLevels ? PeopleFilterType.AccessLevels : workWeek.FilterBy == WorkWeekFilters.BadgeTypes ? PeopleFilterType.BadgeType : PeopleFilterType.People;
                UnpaidLunch = workWeek.UnpaidLunchMinues;
                RoundingValue = workWeek.TimeAdjustment == WorkWeekTimeAdjustmentOptions.NearestHalf ? TimeAdjusted.NearestHalf : workWeek.TimeAdjustment == WorkWeekTimeAdjustmentOptions.NearestFull ? TimeAdjusted.NearestFull : workWeek.TimeAdjustment == WorkWeekTimeAdjustmentOptions.NearestQuarter ? TimeAdjusted.NearestQuarter : TimeAdjusted.Exact;
                // Setting DayInWeek here also refreshes the SelectedWeek label.
                DayInWeek = workWeek.ReportDate;
            }
        }

        /// <summary>
        /// Needs PeopleFilterType already set by LoadScheduledReportData, because only the
        /// collection for that type is fetched from the server. Called earlier, it would read
        /// whatever PeopleFilterType held before.
        /// </summary>
        public async Task LoadScheduledReportDataAsync()
        {
            if (ReportItem is WorkWeekMetadata workWeek)
            {
                if (PeopleFilterType == PeopleFilterType.People && workWeek.FilterByKeys.Any())
                {
                    var people = await GlobalContext.Client.GetByIdsAsync(workWeek.FilterByKeys);
                    AssignedPeople = new ObservableCollection<AssociationViewModel>(people.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
                else if (PeopleFilterType == PeopleFilterType.AccessLevels && workWeek.FilterByKeys.Any())
                {
                    var people = await GlobalContext.Client.GetByIdsAsync(workWeek.FilterByKeys);
                    AccessLevels = new ObservableCollection<AssociationViewModel>(people.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
                else if (PeopleFilterType == PeopleFilterType.BadgeType && workWeek.FilterByKeys.Any())
                {
                    var people = await GlobalContext.Client.GetByIdsAsync(workWeek.FilterByKeys);
                    BadgeTypes = new ObservableCollection<AssociationViewModel>(people.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }

                // If the people in the filter are empty and the report has been saved then we wont be able to re schedule it again
                ShowPeopleFilters = !workWeek.FilterByKeys.Any() && ScheduledReportItemViewModel?.CronJob?.Key != default;

                // Readers are looked up only when keys exist, so an empty list makes no server
                // call.
                InReaders = workWeek.InReaders.Any() ? new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetByIdsAsync(workWeek.InReaders)).Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>()) : new ObservableCollection<AssociationViewModel>();
                OutReaders = workWeek.OutReaders.Any() ? new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetByIdsAsync(workWeek.OutReaders)).Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>()) : new ObservableCollection<AssociationViewModel>();
            }
        }

        /// <summary>
        /// Opens the report document under a key made of Guid.Empty's text followed by the folder
        /// key. The report is built from the current ReportItem, which only SetScheduledReportData
        /// replaces with the form's values.
        /// </summary>
        public override void RunReport()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = $"{Guid.Empty}{Folder.Key}",
                ViewModelFactory = async () => await WorkWeekReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ReportItem.GetType(), ScheduledReportItemViewModel.CommonName)
            });
        }

        /// <summary>
        /// Rebuilds ReportItem from the form as the reverse of LoadScheduledReportData, then sets a
        /// job definition that points at WorkWeek.dll.
        /// </summary>
        public override void SetScheduledReportData()
        {
            ReportItem = new WorkWeekMetadata
            {
                FilterBy = PeopleFilterType == PeopleFilterType.People ? WorkWeekFilters.People : PeopleFilterType == PeopleFilterType.AccessLevels ? WorkWeekFilters.AccessLevels : WorkWeekFilters.BadgeTypes,
                FilterByKeys = PeopleFilterType == PeopleFilterType.People ? AssignedPeople?.Where(y => y.Item?.Key != default).Select(x => x.Item.Key).ToArray() : PeopleFilterType == PeopleFilterType.AccessLevels ? AccessLevels?.Where(y => y.Item?.Key != default).Select(x => x.Item.Key).ToArray() : BadgeTypes?.Where(y => y.Item?.Key != default).Select(x => x.Item.Key).ToArray(),
                DateFilterBy = EntryExitReport == EntryExitReport.ThisWeek ? WorkWeekDateFilters.EntryExit : WorkWeekDateFilters.Transactions,
                InReaders = InReaders.Select(x => x.Item.Key).ToArray(),
                OutReaders = OutReaders.Select(x => x.Item.Key).ToArray(),
                ReportDate = DayInWeek,
                IncludeChildFolders = SpanScope,
                HidePersonalInfo = HidePersonDetails,
                UnpaidLunchMinues = UnpaidLunch,
                TimeAdjustment = RoundingValue == TimeAdjusted.NearestHalf ? WorkWeekTimeAdjustmentOptions.NearestHalf : RoundingValue == TimeAdjusted.NearestFull ? WorkWeekTimeAdjustmentOptions.NearestFull : RoundingValue == TimeAdjusted.NearestQuarter ? WorkWeekTimeAdjustmentOptions.NearestQuarter : WorkWeekTimeAdjustmentOptions.Exact,
            };

            JobDefinition = new JobDefinitionInfo
            {
                AssemblyFileName = "WorkWeek.dll",
                CommonName = "WorkWeekReport",
                Monikers = new MonikerItem[]
                {
                    new MonikerItem()
                    {

                        Namespace = "Lanmerel.JobDefinitions",
                        Nickname = "WorkWeekReport"
                    }
                }
            };
        }

        /// <summary>
        /// Only a report that came with a saved job key loads stored values. The synchronous load
        /// must come first, because the async load reads the PeopleFilterType it sets.
        /// </summary>
        protected async override Task Initialize()
        {
            CustomForms = await GlobalContext.LoadCustomForms(Folder);

            if (ReportItem != default && ScheduledReportItemViewModel.CronJob.Key != default)
            {
                LoadScheduledReportData();
                await LoadScheduledReportDataAsync();
              await  ScheduledReportItemViewModel.LoadRecipients();
            }
        }

        public async override Task Export()
        {
            try
            {
                Exporting = true;
                // Turns the entries of the selected people, access level or badge type list into
                // the person IDs the report logic takes.
                var studentIds = await GlobalContext.ConvertPersonFilters(PeopleFilterType, PeopleFilterType == PeopleFilterType.AccessLevels ? AccessLevels : PeopleFilterType == PeopleFilterType.BadgeType ? BadgeTypes : AssignedPeople, Folder);
                // Uses a new client built from the shared client's base address and token.
                var db = new WorkWeekReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "Events", Folder);
                // Keys of the event types to merge. Either one may be missing, and missing ones
                // are dropped.
                var mergeArray = new[] { GlobalContext.IntegrationServiceAccessGranted?.Key, GlobalContext.AccessGrantedEventType?.Key }.Where(x => x != default).ToArray();

                // Dates, rounding and unpaid lunch come from ReportItem, not from the form fields.
                // The range is ReportDate through six days later. Without a ReportDate, it runs
                // from the Sunday-based start of the current week to six days after it.
                dynamic data = db.CreateWorkWeekReportPerams(HidePersonDetails, SpanScope, studentIds, InReaders.Select(x => x.Item.Key).ToArray(), OutReaders.Select(x => x.Item.Key).ToArray(), mergeArray, new Tuple<DateTime, DateTime>(ReportItem.ReportDate ?? ObjectPersistence.StartOfWeek(DateTime.Today, DayOfWeek.Sunday), ReportItem.ReportDate?.AddDays(6) ?? ObjectPersistence.StartOfWeek(DateTime.Today, DayOfWeek.Sunday).AddDays(6)), GlobalContext.ConvertScheduledReporting(ReportItem.TimeAdjustment), ReportItem.UnpaidLunchMinues, "", "");
                List<object> rows = await db.LoadData(data, true);
                await GlobalContext.UnLoadedExport(rows, ReportName ?? Properties.Resources.Advanced_work_week_report);
                // Exporting is cleared on success here and in the catch block on failure, so the
                // busy state never stays set.
                Exporting = false;
            }
            catch (Exception ex)
            {
                // Any failure while converting filters, loading rows or exporting ends here and is
                // shown as the message from HandleException.
                Exporting = false;
                DXMessageBox.Show(GlobalContext.HandleException(ex, $"{nameof(WorkWeekReportFilterViewModel)}", nameof(Export)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
            }
        }
    }
}
