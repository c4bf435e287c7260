/*
 * Backs the filter screen of the active-cards-last-used report: it holds the people filter choice,
 * the days-not-used threshold and the selected badge types, access levels or people. From these it
 * can export the report, open it in a document view, or turn them into scheduled-job metadata. The
 * constructor sets defaults from the given metadata and job, and Initialize reloads a saved job's
 * settings. LoadScheduledReportData must run before LoadScheduledReportDataAsync, because the
 * async step reads the PeopleFilterType that the sync step sets. SetScheduledReportData writes the
 * current selections back into ReportItem and JobDefinition.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using Reports.ReportLogic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class ActiveCardsLastUsedReportFilterViewModel : BaseReportFilterViewModel<ActiveCardsLastUsedMetadata, ActiveCardsLastUsedReportFilterView>
    {
        /// <summary>
        /// Chooses which one of the three collections below Export and SetScheduledReportData read;
        /// the other two are kept but ignored.
        /// </summary>
        public virtual PeopleFilterType PeopleFilterType { get; set; }

        /// <summary>
        /// Null falls back to 30 days in both Export and SetScheduledReportData.
        /// </summary>
        public virtual int? DaysNotUsed { get; set; }

        public virtual bool IsSaved { get; set; }

        /// <summary>
        /// The properties are virtual so the proxy that ViewModelSource.Create generates can raise
        /// change notifications for them.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> BadgeTypes { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AccessLevels { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedPeople { get; set; } = new ObservableCollection<AssociationViewModel>();

        public ActiveCardsLastUsedReportFilterViewModel(ActiveCardsLastUsedMetadata item, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = item;
            // A new report always starts at 30 days; a saved job takes its value from the stored
            // metadata.
            DaysNotUsed = Job == null ? 30 : item.DaysNotUsed;
            CanSchedule = folder is InstanceInfo;
            IsSaved = Job?.Key != null;
            // With no job, Job?.Key is null and the concatenation leaves just the folder key, so
            // all unsaved reports on one folder share a key.
            Key = folder.Key + Job?.Key;
            if (showSpanScope && folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder))
            {
                // Span scope is offered only when this folder is the instance-scope root itself.
                // SingleOrDefault throws if more than one "InstanceScope" link exists; none leaves
                // span scope off.
                if (folder.Key == folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey)
                {
                    ShowSpanScope = true;
                    SpanScope = true;
                }
            }
            // A new report gets a default schedule that runs every day at the current hour and
            // minute; the DateTime uses year 1, January 1 only to carry that time of day.
            if(Job == null)
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new CronExpressionViewModel { DayOfMonth = "*/1", Month = "*", DayOfWeek = "*", Hours = System.DateTime.Now.Hour.ToString(), Minutes = System.DateTime.Now.Minute.ToString() }, new System.DateTime(1, 1, 1, System.DateTime.Now.Hour, System.DateTime.Now.Minute, 0));
            }
            else
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null, null);
            }
            SetCaption($"{Resources.New} {Resources.Active_Cards_Last_Used_Report}"); ;
        }

        /// <summary>
        /// Building through ViewModelSource.Create yields the POCO proxy rather than a plain
        /// instance; the returned task is already completed.
        /// </summary>
        public static Task<ActiveCardsLastUsedReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, ActiveCardsLastUsedMetadata item, bool showSpanScope = false, CronJobInfo job = null)
        {
            var viewModel = ViewModelSource.Create(() => new ActiveCardsLastUsedReportFilterViewModel(item, showSpanScope, folder, person, job));
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Custom forms load first. The saved-job branch then restores scalar settings, then the
        /// selected items that depend on them, then the recipients.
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

        /// <summary>
        /// Returns null for folders that are not instances; otherwise it picks the first definition
        /// whose assembly name matches the one SetScheduledReportData writes.
        /// </summary>
        public override async Task<JobDefinitionInfo> GetJobDefinition()
        {
            var instance = Folder as InstanceInfo;

            if (instance != null)
            {
                var jobDefinitions = await GlobalContext.Client.GetJobDefinitionsAsync(instance);

                return jobDefinitions.FirstOrDefault(x => x.AssemblyFileName == "ActiveCardsLastUsed.dll");
            }
            return null;
        }

        /// <summary>
        /// The only validation is that a scheduled report needs a common name; failing it sets
        /// Error and fires the validation event.
        /// </summary>
        public override bool HasErrors()
        {
            if (IsScheduledReport && string.IsNullOrWhiteSpace(ScheduledReportItemViewModel.CommonName))
            {
                Error = true;
                ErrorEvent.DoValidate();
                return true;
            }
            return false;
        }

        public override void LoadScheduledReportData()
        {
            var metadata = ReportItem;
            if (metadata != null)
            {
                // AccessLevels maps to AccessLevels and BadgeTypes to BadgeType; any other
                // FilterBy value falls through to People.
                PeopleFilterType = metadata.FilterBy == ActiveCardsLastUsedFilters.AccessLevels ? PeopleFilterType.AccessLevels : metadata.FilterBy == ActiveCardsLastUsedFilters.BadgeTypes ? PeopleFilterType.BadgeType : PeopleFilterType.People;
                SpanScope = metadata.IncludeChildFolders;
                DaysNotUsed = metadata.DaysNotUsed;
                HidePersonDetails = metadata.HidePersonalInfo;
            }
        }

        public async Task LoadScheduledReportDataAsync()
        {
            var metadata = ReportItem;
            if (metadata != null)
            {
                // Only the collection that matches the current filter type is reloaded. An empty
                // key list leaves every collection as it was. The three branches make the same
                // lookup call and differ only in the target collection.
                if (PeopleFilterType == PeopleFilterType.People && metadata.FilterByKeys.Any())
                {
                    var assignedPeople = await GlobalContext.Client.GetByIdsAsync(metadata.FilterByKeys);
                    AssignedPeople = new ObservableCollection<AssociationViewModel>(assignedPeople.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
                else if (PeopleFilterType == PeopleFilterType.AccessLevels && metadata.FilterByKeys.Any())
                {
                    var accessLevels = await GlobalContext.Client.GetByIdsAsync(metadata.FilterByKeys);
                    AccessLevels = new ObservableCollection<AssociationViewModel>(accessLevels.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
                else if (PeopleFilterType == PeopleFilterType.BadgeType && metadata.FilterByKeys.Any())
                {
                    var genericItem = await GlobalContext.Client.GetByIdsAsync(metadata.FilterByKeys);
                    BadgeTypes = new ObservableCollection<AssociationViewModel>(genericItem.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
            }
        }

        public override async Task Export()
        {
            try
            {
                Exporting = true;
                // Resolves the collection for the active filter type into person filters scoped to
                // the folder before the report logic runs.
                var selectedPeople = await GlobalContext.ConvertPersonFilters(PeopleFilterType, PeopleFilterType == PeopleFilterType.AccessLevels ? AccessLevels : (PeopleFilterType == PeopleFilterType.BadgeType ? BadgeTypes : AssignedPeople), Folder);

                // The report logic gets its own Client, built from the global client's base
                // address and token.
                var logic = new ActiveCardsLastUsedReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "KeepObjects", Folder);
                var reportParams = logic.CreateActiveCardsLastUsedReportParams(HidePersonDetails, SpanScope, DaysNotUsed ?? 30, selectedPeople);

                List<object> report = await logic.LoadData(reportParams);

                await GlobalContext.UnLoadedExport(report, ReportName ?? Resources.Active_Cards_Last_Used_Report);
                // Exporting is cleared on both the success path and the catch path, so a failed
                // export does not leave the flag set.
                Exporting = false;
            }
            catch (Exception ex)
            {
                Exporting = false;
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ActiveCardsLastUsedReportFilterViewModel), "Export"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public override void RunReport()
        {
            // The document key is the empty-GUID string plus the folder key. The factory opens the
            // report view with the current ReportItem and the schedule's common name.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Guid.Empty.ToString() + Folder.Key,
                ViewModelFactory = async () => await ActiveCardsLastUsedReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ReportItem.GetType(), ScheduledReportItemViewModel.CommonName)
            });
        }

        /// <summary>
        /// Does the reverse of LoadScheduledReportData, except that DaysNotUsed falls back to 30.
        /// Entries with no item or no item key are dropped from FilterByKeys: with three selected
        /// people, one of them having a null Item, two keys are stored.
        /// </summary>
        public override void SetScheduledReportData()
        {
            var metadata = new ActiveCardsLastUsedMetadata
            {
                IncludeChildFolders = SpanScope,
                FilterBy = PeopleFilterType == PeopleFilterType.People ? ActiveCardsLastUsedFilters.People : PeopleFilterType == PeopleFilterType.AccessLevels ? ActiveCardsLastUsedFilters.AccessLevels : ActiveCardsLastUsedFilters.BadgeTypes,
                FilterByKeys = (PeopleFilterType == PeopleFilterType.People ? AssignedPeople : (PeopleFilterType == PeopleFilterType.AccessLevels ? AccessLevels : BadgeTypes))?.Where(y => y.Item?.Key != null).Select(x => x.Item.Key).ToArray(),
                DaysNotUsed = DaysNotUsed ?? 30,
                HidePersonalInfo = HidePersonDetails,
            };

            ReportItem = metadata;

            // The assembly file name must stay equal to the one GetJobDefinition looks for, or a
            // saved job's definition will not be found again.
            JobDefinition = new JobDefinitionInfo
            {
                AssemblyFileName = "ActiveCardsLastUsed.dll",
                CommonName = "ActiveCardsLastUsedReport",
                Monikers = new MonikerItem[]
                    {
                        new MonikerItem
                        {
                            Namespace = "Lanmerel.JobDefinitions",
                            Nickname = "ActiveCardsLastUsedReport"
                        }
                    }
            };
        }
    }
}
