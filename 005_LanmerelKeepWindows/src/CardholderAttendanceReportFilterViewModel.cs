/*
 * Backs the filter dialog for a cardholder attendance report, which can run the report now, export
 * its rows, or be saved as a scheduled job. The constructor sets up scheduling state from an
 * optional cron job. Initialize loads custom forms and then, for a saved job, restores the dialog
 * from ReportItem: first the synchronous field mapping, then the asynchronous loading of the
 * selected people, access levels or badge types. SetScheduledReportData maps the dialog state back
 * into metadata and a job definition. Export reads the live properties directly.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class CardholderAttendanceReportFilterViewModel : BaseReportFilterViewModel<CardholderAttendanceMetadata, CardholderAttendanceReportFilterView>
    {
        /// <summary>
        /// True when the constructor was given a job that has a key, meaning the dialog is editing
        /// an existing schedule.
        /// </summary>
        public virtual bool IsSaved { get; set; }
        public virtual bool UseLocalTime { get; set; }
        public virtual DateTime? ReportDate { get; set; }
        public virtual RelativeDateFilter RelativeDate { get; set; } = RelativeDateFilter.Today;
        /// <summary>
        /// Only one of the three selection collections is used at a time, chosen by
        /// PeopleFilterType, in Export, SetScheduledReportData and LoadScheduledReportDataAsync.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> BadgeTypes { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AssociationViewModel> AccessLevels { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AssociationViewModel> AssignedPeople { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual PeopleFilterType PeopleFilterType { get; set; }


        public CardholderAttendanceReportFilterViewModel(CardholderAttendanceMetadata item, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = item;
            // Scheduling is offered only when the folder is an instance.
            CanSchedule = folder is InstanceInfo;
            IsSaved = Job?.Key != null;
            // For a new report Job is null, so the key comes from the folder key alone.
            Key = folder.Key + Job?.Key;
            // The child-folder option is shown and pre-checked only when the caller asks for it,
            // the folder is an enterprise instance, and the folder's InstanceScope link points
            // back to the folder itself. SingleOrDefault throws if the folder has more than one
            // InstanceScope link.
            if (showSpanScope && folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder))
            {
                if (folder.Key == folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey)
                {
                    ShowSpanScope = true;
                    SpanScope = true;
                }
            }

            // A new report gets a default schedule of every day at the current time. Opened at
            // 14:05, it gets Hours "14" and Minutes "5", plus a DateTime of 0001-01-01 14:05:00
            // that carries only the time of day. ReportDate defaults to now.
            if (Job == null)
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person,
                    new CronExpressionViewModel
                    {
                        DayOfMonth = "*/1",
                        Month = "*",
                        DayOfWeek = "*",
                        Hours = DateTime.Now.Hour.ToString(),
                        Minutes = DateTime.Now.Minute.ToString()
                    },
                   new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0));
                ReportDate = DateTime.Now;
            }
            else
            {
                // An existing job is loaded from the job itself, and ReportDate stays null until
                // Initialize restores it from ReportItem.
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null, null);
            }

            SetCaption($"{Properties.Resources.New} {Properties.Resources.Cardholder_Attendance_Report}");
        }

        /// <summary>
        /// ViewModelSource.Create builds a DevExpress POCO proxy, so the virtual properties raise
        /// change notifications. The result is returned as an already completed task.
        /// </summary>
        public static Task<CardholderAttendanceReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, CardholderAttendanceMetadata item, bool showSpanScope = false, CronJobInfo job = null)
        {
            var viewModel = ViewModelSource.Create(() => new CardholderAttendanceReportFilterViewModel(item, showSpanScope, folder, person, job));
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        public async override Task<JobDefinitionInfo> GetJobDefinition()
        {
            // Folders that are not instances have no job definitions, and null is returned for
            // them.
            if (Folder is InstanceInfo instance)
            {
                await GlobalContext.Client.GetJobDefinitionsAsync(instance);
                // Picks the first definition whose assembly name matches the one
                // SetScheduledReportData writes, or null if there is none.
                return (await GlobalContext.Client.GetJobDefinitionsAsync(instance)).FirstOrDefault(x => x.AssemblyFileName == "CardholderAttendance.dll");
            }
            return null;
        }

        public override bool HasErrors()
        {
            // A scheduled report must have a name. This check runs first and flags the field
            // through the validation event instead of showing a dialog.
            if (IsScheduledReport && string.IsNullOrWhiteSpace(ScheduledReportItemViewModel.CommonName))
            {
                Error = true;
                ErrorEvent.DoValidate();
                return true;
            }
            // A report date is required unless the cron job is enabled.
            if (ReportDate is null && !ScheduledReportItemViewModel.CronJob.IsEnabled)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show($"{Properties.Resources.No_Report_Date_Selected}", $"{Properties.Resources.Error}", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Error);
                return true;
            }
            return false;
        }

        public override void LoadScheduledReportData()
        {

            // Restores only the plain fields. The selected items are loaded afterwards by
            // LoadScheduledReportDataAsync, which depends on the PeopleFilterType set here.
            if (ReportItem is CardholderAttendanceMetadata cardholderAttendance)
            {
                ReportDate = cardholderAttendance.ReportDate;
                RelativeDate = cardholderAttendance.DateFilterBy == CardholderAttendanceDateFilters.TodayOnly ? RelativeDateFilter.Today : RelativeDateFilter.TimeFrame;
                UseLocalTime = cardholderAttendance.UseLocalTime;
                // BadgeTypes maps to BadgeType and AccessLevels maps to AccessLevels. Any other
                // saved value falls back to People.
                PeopleFilterType = cardholderAttendance.FilterBy == CardholderAttendanceFilters.BadgeTypes ? PeopleFilterType.BadgeType : cardholderAttendance.FilterBy == CardholderAttendanceFilters.AccessLevels ? PeopleFilterType.AccessLevels : PeopleFilterType.People;
                SpanScope = cardholderAttendance.IncludeChildFolders;
                TimeSpanCustomForms = cardholderAttendance.CustomFormTimeFrame;
                // The lookup needs CustomForms to be loaded already, which Initialize does before
                // calling this method. SingleOrDefault throws if two forms share an application
                // name.
                CustomFormKey = CustomForms?.SingleOrDefault(x => x.ApplicationName == cardholderAttendance.CustomForm)?.Key;
                // Stays null when there is no custom form or no saved property.
                CustomFormProperty = CustomForm != null && cardholderAttendance.CustomFormProperty != null ? CustomFormProperties.SingleOrDefault(x => x.Property == cardholderAttendance.CustomFormProperty) : null;
                // Only TimeFrame comes back as TimeFrame. SetScheduledReportData also saves
                // DateRange as TimeFrame, so a DateRange choice reopens as TimeFrame.
                CustomFormDateTimeFilterType = cardholderAttendance.CustomFormDateFilterType == CustomFormDateFilter.TimeFrame ? DateTimeFilterType.TimeFrame : DateTimeFilterType.Normal;
                HidePersonDetails = cardholderAttendance.HidePersonalInfo;
            }
        }

        /// <summary>
        /// Fills only the collection that matches the restored filter type. With no saved keys,
        /// every collection stays empty.
        /// </summary>
        public async Task LoadScheduledReportDataAsync()
        {
            if (ReportItem is CardholderAttendanceMetadata cardholderAttendance)
            {
                if (PeopleFilterType == PeopleFilterType.People && cardholderAttendance.FilterByKeys.Any())
                {
                    var persons = await GlobalContext.Client.GetByIdsAsync(cardholderAttendance.FilterByKeys);
                    AssignedPeople = new ObservableCollection<AssociationViewModel>(persons.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
                else if (PeopleFilterType == PeopleFilterType.AccessLevels && cardholderAttendance.FilterByKeys.Any())
                {
                    var levels = await GlobalContext.Client.GetByIdsAsync(cardholderAttendance.FilterByKeys);
                    AccessLevels = new ObservableCollection<AssociationViewModel>(levels.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
                else if (PeopleFilterType == PeopleFilterType.BadgeType && cardholderAttendance.FilterByKeys.Any())
                {
                    var badges = await GlobalContext.Client.GetByIdsAsync(cardholderAttendance.FilterByKeys);
                    BadgeTypes = new ObservableCollection<AssociationViewModel>(badges.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
            }
        }

        /// <summary>
        /// Opens the report view in a new document. The view model is built lazily by the factory
        /// from ReportItem, its runtime type and the scheduled report's common name.
        /// </summary>
        public override void RunReport()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = new Guid().ToString() + Folder.Key,
                ViewModelFactory = async () => await CardholderAttendanceReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ReportItem.GetType(), ScheduledReportItemViewModel.CommonName)
            });
        }

        public override async Task Export()
        {
            try
            {
                Exporting = true;
                // Passes the selection collection that matches the active filter type.
                var people = await GlobalContext.ConvertPersonFilters(PeopleFilterType, PeopleFilterType == PeopleFilterType.AccessLevels ? AccessLevels : PeopleFilterType == PeopleFilterType.BadgeType ? BadgeTypes : AssignedPeople, Folder);
                // Uses both access-granted event types when they are known and drops any that are
                // missing.
                var eventTypes = new string[] { GlobalContext.AccessGrantedEventType?.Key, GlobalContext.IntegrationServiceAccessGranted?.Key }.Where(x => x != null).ToArray();
                // A separate client is built from the shared client's base address and token for
                // this export.
                var client = new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT);
                var cardholderLogic = new Reports.ReportLogic.CardholderAttendanceReportLogic(client, "Events", Folder);
                // The hide-details, child-folder and custom-form flags, ReportDate, CustomForm and
                // CustomFormProperty all come from the live view model properties.
                var cardholderParams = cardholderLogic.CreateCardholderAttendanceReportParams(HidePersonDetails, SpanScope, CustomForm != null, eventTypes, people, TimeZoneInfo.Local, ReportDate, "", "", CustomFormProperty?.Property, CustomForm?.ApplicationName, null, null);
                List<object> data = await cardholderLogic.LoadData(cardholderParams, true);
                // Falls back to the report's resource name when ReportName is null.
                await GlobalContext.UnLoadedExport(data, ReportName ?? Properties.Resources.Cardholder_Attendance_Report);

                Exporting = false;
            }
            catch (Exception ex)
            {
                // Exporting is cleared on both paths. Failures are shown to the user rather than
                // rethrown.
                Exporting = false;
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(CardholderAttendanceReportFilterViewModel), nameof(Export)), $"{Properties.Resources.Error}", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.OK);
            }
        }


        /// <summary>
        /// Reverses LoadScheduledReportData: it rebuilds ReportItem from the dialog and sets the
        /// job definition used for scheduling.
        /// </summary>
        public override void SetScheduledReportData()
        {
            // Today maps to TodayOnly, and any other relative date maps to TimeFrameBased.
            ReportItem = new CardholderAttendanceMetadata
            {
                ReportDate = ReportDate,
                DateFilterBy = RelativeDate == RelativeDateFilter.Today ? CardholderAttendanceDateFilters.TodayOnly : CardholderAttendanceDateFilters.TimeFrameBased,
                UseLocalTime = UseLocalTime,
                IncludeChildFolders = SpanScope,
                FilterBy = PeopleFilterType == PeopleFilterType.People ? CardholderAttendanceFilters.IndividualPeople : PeopleFilterType == PeopleFilterType.AccessLevels ? CardholderAttendanceFilters.AccessLevels : CardholderAttendanceFilters.BadgeTypes,
                FilterByKeys = PeopleFilterType == PeopleFilterType.People ? AssignedPeople?.Where(x => x.Item != null).Select(x => x.Item.Key).ToArray() : PeopleFilterType == PeopleFilterType.AccessLevels ? AccessLevels.Where(x => x.Item != null).Select(x => x.Item.Key).ToArray() : BadgeTypes.Where(x => x.Item != null).Select(x => x.Item.Key).ToArray(),
                CustomFormDateFilterType = (CustomFormDateTimeFilterType == DateTimeFilterType.TimeFrame || CustomFormDateTimeFilterType == DateTimeFilterType.DateRange) ? CustomFormDateFilter.TimeFrame : CustomFormDateFilter.AllDates,
                CustomFormTimeFrame = TimeSpanCustomForms,
                CustomForm = CustomForm?.ApplicationName,
                CustomFormProperty = CustomFormProperty?.Property,
                HidePersonalInfo = HidePersonDetails
            };

            // The assembly name must match the one GetJobDefinition searches for.
            JobDefinition = new JobDefinitionInfo
            {
                AssemblyFileName = "CardholderAttendance.dll",
                CommonName = $"CardholderAttendanceReport",
                Monikers = new[] { new MonikerItem { Namespace = @"Lanmerel.JobDefinitions", Nickname = $"CardholderAttendanceReport" } }
            };
        }

        /// <summary>
        /// Custom forms are loaded first because LoadScheduledReportData looks up the saved form
        /// among them. Restoring happens only when both a report item and a saved cron job key
        /// exist, and the async selection load must follow the synchronous mapping. Recipients are
        /// loaded last.
        /// </summary>
        protected override async Task Initialize()
        {

            CustomForms = await GlobalContext.LoadCustomForms(Folder);

            if (ReportItem is not null && ScheduledReportItemViewModel.CronJob.Key is not null)
            {
                LoadScheduledReportData();
                await LoadScheduledReportDataAsync();
                await ScheduledReportItemViewModel.LoadRecipients();
            }
        }
    }
}
