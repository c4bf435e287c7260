using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Reports.ReportLogic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class ReaderReportFilterViewModel : BaseReportFilterViewModel<LocalMetadata, OutputReportFilterView>
    {
        public virtual bool IsSaved { get; set; }

        public static Task<ReaderReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, LocalMetadata item, bool showSpanScope = false, CronJobInfo job = null)
        {
            var vm = ViewModelSource.Create(() => new ReaderReportFilterViewModel(item, showSpanScope, folder, person, job));

            vm.Folder = folder;

            return Task.FromResult(vm);
        }

        public ReaderReportFilterViewModel(LocalMetadata reportItem, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            this.Folder = folder;
            this.ReportItem = reportItem;
            this.CanSchedule = false;
            this.Key = folder.Key + Job?.Key;
            this.IsSaved = Job?.Key != null;
            if (showSpanScope && folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(this.Folder))
            {
                if (folder.Key == folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey)
                {
                    this.ShowSpanScope = true;
                    this.SpanScope = true;
                }
            }

            if (Job == null)
            {
                this.ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                this.ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new CronExpressionViewModel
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
                this.ScheduledReportItemViewModel = new ScheduledReportItemViewModel();

                this.ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null, null);
            }

            SetCaption(Properties.Resources.New + " " + Properties.Resources.Reader_Summary_Report);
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
                this.Error = true;
                ErrorEvent.DoValidate();
                return true;
            }

            return false;
        }

        public override void LoadScheduledReportData()
        {
            var reportData = ReportItem;

            if (reportData != null)
            {
                this.SpanScope = reportData.IncludeChildFolders;
            }
        }

        public override void RunReport()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Guid.Empty.ToString() + Folder.Key,
                ViewModelFactory = async () => await ReaderReportViewModel.Create(this.Folder, new GenericInfo(), ReportItem, this.ScheduledReportItemViewModel.CommonName)
            });
        }

        public override void SetScheduledReportData()
        {
            ReportItem = new LocalMetadata("ReaderReport") { IncludeChildFolders = SpanScope };
            JobDefinition = null;
        }

        protected override async Task Initialize()
        {
            CustomForms = await GlobalContext.LoadCustomForms(Folder);

            if (this.ReportItem != null && this.ScheduledReportItemViewModel.CronJob.Key != null)
            {
                LoadScheduledReportData();
                await this.ScheduledReportItemViewModel.LoadRecipients();
            }
        }

        public override async Task Export()
        {
            try
            {
                this.Exporting = true;
                var reportLogic = new ReaderSummaryReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT),
                             nameof(Properties.Resources.KeepObjects), this.Folder);
                var parameters = reportLogic.CreateReaderReportPerams(this.SpanScope);

                List<object> items = await reportLogic.LoadData(parameters);

                await GlobalContext.UnLoadedExport(items, ReportName ?? Properties.Resources.Reader_Summary_Report);

                this.Exporting = false;
            }
            catch (Exception e)
            {
                this.Exporting = false;
                DXMessageBox.Show(GlobalContext.HandleException(e, "OutputReportFilterViewModel", "Export"),
                     Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
    }
}
