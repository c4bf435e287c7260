using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Reports.ReportLogic;
using Lanmerel.Keep.Windows.Properties;
using DevExpress.Xpf.Core;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Audit Logs Report filter ViewModel
    /// </summary>
    public class AuditLogsReportFilterViewModel : BaseReportFilterViewModel<AuditLogsMetadata, AuditLogsReportFilterView>
    {
        public virtual DateTime? StartDate { get; set; }

        public virtual DateTime? EndDate { get; set; }

        public AuditLogsReportFilterViewModel(AuditLogsMetadata item, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = item;
            CanSchedule = Folder is InstanceInfo;
            IsSaved = Job?.Key != null;
            Key = Folder.Key + Job?.Key;

            if (showSpanScope && Folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder))
            {
                if (Folder.Key == Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey)
                {
                    ShowSpanScope = true;
                    SpanScope = true;
                }
            }

            if (Job == null)
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(
                    true,
                    null,
                    person,
                    new CronExpressionViewModel() { DayOfMonth = "*/1", Month = "*", DayOfWeek = "*", Hours = DateTime.Now.Hour.ToString(), Minutes = DateTime.Now.Minute.ToString() },
                    new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0));
            }
            else
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();

                ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null, null);
            }
            SetCaption(Resources.New + " " + Resources.Audit_Logs_Report);
        }

        public virtual bool IsSaved { get; set; }

        public static Task<AuditLogsReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, AuditLogsMetadata item, bool showSpanScope = false, CronJobInfo job = null)
        {
            var viewModel = ViewModelSource.Create(() => new AuditLogsReportFilterViewModel(item, showSpanScope, folder, person, job));

            viewModel.Folder = folder;

            return Task.FromResult(viewModel);
        }

        public async override Task<JobDefinitionInfo> GetJobDefinition()
        {
            if (Folder is InstanceInfo instance)
            {
                return (await GlobalContext.Client.GetJobDefinitionsAsync(instance)).SingleOrDefault(x => x.AssemblyFileName == "AuditLogs.dll");
            }
            else
            {
                return null;
            }
        }

        public override bool HasErrors()
        {
            if (IsScheduledReport && string.IsNullOrWhiteSpace(ScheduledReportItemViewModel.CommonName))
            {
                Error = true;
                ErrorEvent.DoValidate();
                return true;
            }
            else
                return false;
        }

        public override void LoadScheduledReportData()
        {
            var jobData = ReportItem;
            if (jobData != null)
            {
                TimeSpan = jobData.TimeFrame;
                StartDate = jobData.StartDate ?? DateTime.MinValue;
                EndDate = jobData.EndDate ?? DateTime.MaxValue;

                DateTimeFilterType = jobData.DateTimeFilterBy == AuditLogsDateFilter.TimeFrame ? Windows.DateTimeFilterType.TimeFrame : (jobData.DateTimeFilterBy == AuditLogsDateFilter.DateRange) ? Windows.DateTimeFilterType.DateRange : Windows.DateTimeFilterType.None;
                SpanScope = jobData.IncludeChildFolders;
            }
        }

        public override void RunReport()
        {
            Messenger.Default.Send(new ShowDocumentRequest() { Key = Guid.Empty.ToString() + Folder.Key, ViewModelFactory = async () => await AuditLogsReportViewModel.Create(Folder, new GenericInfo(), this.ReportItem, this.ReportItem.GetType(), this.ScheduledReportItemViewModel.CommonName) });
        }

        public override void SetScheduledReportData()
        {
            ReportItem = new AuditLogsMetadata()
            {
                TimeFrame = TimeSpan ?? "1h",
                DateTimeFilterBy = this.DateTimeFilterType == Windows.DateTimeFilterType.TimeFrame ? AuditLogsDateFilter.TimeFrame : (this.DateTimeFilterType == Windows.DateTimeFilterType.DateRange) ? AuditLogsDateFilter.DateRange : AuditLogsDateFilter.None,
                StartDate = StartDate,
                EndDate = EndDate,
                IncludeChildFolders = SpanScope
            };

            base.JobDefinition = new JobDefinitionInfo()
            {
                AssemblyFileName = "AuditLogs.dll",
                CommonName = "AuditLogsReport",
                Monikers = new MonikerItem[]
                {
                    new MonikerItem()
                    {
                        Namespace = "Lanmerel.JobDefinitions",
                        Nickname = "AuditLogsReport"
                    }
                }
            };
        }

        protected async override Task Initialize()
        {
            CustomForms = await GlobalContext.LoadCustomForms(Folder);

            if (ReportItem != null && ScheduledReportItemViewModel.CronJob.Key != null)
            {
                LoadScheduledReportData();
                await ScheduledReportItemViewModel.LoadRecipients();
            }
        }

        Tuple<DateTime, DateTime> GetDateRange()
        {
            var model = ReportItem;
            if (model != null)
            {
                if (model.DateTimeFilterBy != AuditLogsDateFilter.None)
                {
                    if (model.DateTimeFilterBy == AuditLogsDateFilter.TimeFrame)
                    {
                        var filter = new DateTimeFilter() { DateTimeFilterType = Windows.DateTimeFilterType.TimeFrame, TimeFrameString = model.TimeFrame };
                        filter.TimeFrame.Text = model.TimeFrame;
                        return new Tuple<DateTime, DateTime>(filter.StartDate.Value, filter.EndDate.Value);
                    }
                }
            }
            return new Tuple<DateTime, DateTime>(model.StartDate ?? DateTime.MinValue, model.EndDate ?? DateTime.MaxValue);
        }

        async public override Task Export()
        {
            try
            {
                Exporting = true;
                var auditLogsReportInstance = new AuditLogsReportLogic(new Keep.WebApi.Wrapper.Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "Events", Folder);

                var dates = GetDateRange();

                var parameters = auditLogsReportInstance.CreateAuditLogsReportParams(SpanScope, dates, TimeZoneInfo.Local, "", "");

                List<object> data = await auditLogsReportInstance.LoadData(parameters);
                await GlobalContext.UnLoadedExport(data, ReportName ?? Resources.Audit_Logs_Report);
                Exporting = false;
            }
            catch (Exception e)
            {
                Exporting = false;
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(AuditLogsReportFilterViewModel), nameof(Export)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
    }
}
