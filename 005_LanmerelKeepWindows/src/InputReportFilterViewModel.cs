using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Reports.ReportLogic;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public class InputReportFilterViewModel : BaseReportFilterViewModel<LocalMetadata, PeopleReportFilterView>
    {
        public virtual Boolean IsSaved { get; set; }

        public InputReportFilterViewModel(LocalMetadata reportItem, Boolean showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = reportItem;
            CanSchedule = false;
            Key = folder.Key + Job?.Key;
            IsSaved = Job?.Key != null;
            if (showSpanScope && folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder) && folder.Key == folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey)
            {
                ShowSpanScope = true;
                SpanScope = true;
            }
            if (Job == null)
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new CronExpressionViewModel { DayOfMonth = "*/1", Month = "*", DayOfWeek = "*", Hours = DateTime.Now.Hour.ToString(), Minutes = DateTime.Now.Minute.ToString() }, new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0));
            }
            else
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null, null);
            }
            SetCaption("New Input Summary Report");
        }
        public async static Task<InputReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, LocalMetadata item, Boolean showSpanScope = false, CronJobInfo job = null)
        {
            var vm = ViewModelSource.Create(() => new InputReportFilterViewModel(item, showSpanScope, folder, person, job));
            vm.Folder = folder;
            return await Task.FromResult(vm);
        }

        public async override Task<JobDefinitionInfo> GetJobDefinition()
        {
            await Task.CompletedTask;
            return null;
        }
        public override Boolean HasErrors()
        {
            if (IsScheduledReport)
                if (String.IsNullOrWhiteSpace(ScheduledReportItemViewModel.CommonName))
                {
                    Error = true;
                    ErrorEvent.DoValidate();
                    return true;
                }
            return false;
        }
        public override void LoadScheduledReportData()
        {
            var pkg = ReportItem;
            if (pkg != null)
            {
                SpanScope = pkg.IncludeChildFolders;
            }
        }
        public override void RunReport()
        {
            Messenger.Default.Send<ShowDocumentRequest>(new ShowDocumentRequest
            {
                Key = new Guid().ToString() + Folder.Key,
                ViewModelFactory = async () =>
                {
                    return await InputReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ScheduledReportItemViewModel.CommonName);
                }
            });
        }

        public override void SetScheduledReportData()
        {
            ReportItem = new LocalMetadata("InputReport")
            {
                IncludeChildFolders = SpanScope,
            };
            JobDefinition = null;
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
        public async override Task Export()
        {
            try
            {
                Exporting = true;
                var logic = new InputReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "KeepObjects", Folder);
                var reportPerams = logic.CreateInputReportPerams(SpanScope);
                List<dynamic> data = await logic.LoadData(reportPerams);
                await GlobalContext.UnLoadedExport(data, ReportName ?? Resources.Input_Summary_Report);
                Exporting = false;
            }
            catch (Exception ex)
            {
                Exporting = false;
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(InputReportFilterViewModel), nameof(Export)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
