using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shell;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    public class ContactTracingReportFilterViewModel : BaseReportFilterViewModel<LocalMetadata, PeopleReportFilterView>
    {

        public virtual int TimeMode { get; set; }
        public virtual int ContactWindow { get; set; }
        public virtual string PersonKey { get; set; }
        public virtual DateTime? OccurredBefore { get; set; }
        public virtual DateTime? OccurredAfter { get; set; }
        public virtual bool IsSaved { get; set; }

        public ContactTracingReportFilterViewModel(LocalMetadata reportItem, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = reportItem;
            CanSchedule = false;
            IsSaved = Job?.Key == null ? false : true;
            Key = folder.Key + Job?.Key;

            if (showSpanScope && folder is InstanceInfo &&
                GlobalContext.IsEnterpriseInstance(Folder) && // Only show for Enterprise instances
                folder.Key == folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey)
            {
                ShowSpanScope = true;
                SpanScope = true;
            }

            if (Job == null)
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new CronExpressionViewModel { DayOfMonth = "*/1", Month = "*", DayOfWeek = "*", Hours = DateTime.Now.Hour.ToString(), Minutes = DateTime.Now.Minute.ToString() }, new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0));
                OccurredAfter = DateTime.Now;
                OccurredBefore = DateTime.Now.AddDays(1);
                TimeMode = 1;
            }
            else
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null);
            }

            SetCaption($"{Properties.Resources.New} {Properties.Resources.Contact_Tracing_Report}");
        }

        public static new Task<ContactTracingReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, LocalMetadata item, bool showSpanScope = false,CronJobInfo job = null)
        {
            var viewModel = ViewModelSource.Create(() => new ContactTracingReportFilterViewModel(item, showSpanScope, folder, person, job));
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        public override async Task<JobDefinitionInfo> GetJobDefinition()
        {
            await Task.CompletedTask;
            return null;
        }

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
            var filterSettings = ReportItem;

            if (filterSettings != null)
            {
                SpanScope = filterSettings.IncludeChildFolders;
                TimeMode = filterSettings.TimeMode;
                ContactWindow = filterSettings.ContactWindow;
                PersonKey = filterSettings.PersonKey;
                OccurredAfter = filterSettings.StartDate;
                OccurredBefore = filterSettings.EndDate;
                HidePersonDetails = filterSettings.HidePersonalInfo;
            }
        }

        public override void RunReport()
        {
            var messager = Messenger.Default;
            var showDoc = new ShowDocumentRequest
            {
                Key = new Guid().ToString() + Folder.Key,
                ViewModelFactory = async () =>
                {
                    return await ContactTracingReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ScheduledReportItemViewModel.CommonName);
                }
            };

            messager.Send(showDoc);
        }

        public override void SetScheduledReportData()
        {
            ReportItem = new LocalMetadata("ContactTracing")
            {
                IncludeChildFolders = SpanScope,
                TimeMode = TimeMode,
                ContactWindow = ContactWindow,
                PersonKey = PersonKey,
                StartDate = OccurredAfter,
                EndDate = OccurredBefore,
                HidePersonalInfo = HidePersonDetails
            };

            JobDefinition = null;
            IsSaved = true;
        }

        protected override async Task Initialize()
        {
            CustomForms = await GlobalContext.LoadCustomForms(Folder);

            if (ReportItem != null && ScheduledReportItemViewModel.CronJob.Key != null)
            {
                LoadScheduledReportData();
                await ScheduledReportItemViewModel.LoadRecipients();
            }
        }

        public override async Task Export()
        {
            try
            {
                Exporting = true;
                var report = new Reports.ReportLogic.ContactTracingReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, userAgent: GlobalContext.USER_AGENT), "Events", Folder);
                var eventTypes = new string[] { GlobalContext.AccessDeniedEventType.Key, GlobalContext.AccessGrantedEventType.Key };
                var contactWindow = TimeMode == 1 ? ContactWindow : TimeMode == 2 ? (ContactWindow * 60) : (ContactWindow * 60 * 60);
                dynamic reportData = await report.LoadData(report.CreateContactTracingReportParams(HidePersonDetails, SpanScope, eventTypes, ReportItem.PersonKey, contactWindow, new Tuple<DateTime, DateTime>(ReportItem.StartDate ?? DateTime.MinValue, ReportItem.EndDate ?? DateTime.MaxValue), "", ""), true);
                List<object> data = reportData;
                await GlobalContext.UnLoadedExport(data, ReportName ?? Properties.Resources.Contact_Tracing_Report);
                Exporting = false;
            }
            catch (Exception ex)
            {
                Exporting = false;
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(ContactTracingReportFilterViewModel), nameof(Export)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
