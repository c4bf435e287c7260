using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    public class OutputReportFilterViewModel : BaseReportFilterViewModel<LocalMetadata, OutputReportFilterView>
    {
        public virtual bool IsSaved { get; set; }

        public OutputReportFilterViewModel(LocalMetadata reportItem, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            Folder = folder;

            ReportItem = reportItem;
            CanSchedule = false;
            Key = folder.Key + Job?.Key;
            IsSaved = Job?.Key != null;

            if (showSpanScope && folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder))
            {
                if (folder.Key == folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey)
                {
                    ShowSpanScope = true;
                    SpanScope = true;
                }
            }

            if (Job == null)
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person,
                    new CronExpressionViewModel { DayOfMonth = "*/1", Month = "*", DayOfWeek = "*", Hours = DateTime.Now.Hour.ToString(), Minutes = DateTime.Now.Minute.ToString() },
                    new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0));
            }
            else
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null, null);
            }

            SetCaption("New Output Summary Report");
        }

        public static Task<OutputReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, LocalMetadata item, bool showSpanScope = false, CronJobInfo job = null)
        {
            var vm = ViewModelSource.Create(() => new OutputReportFilterViewModel(item, showSpanScope, folder, person, job));
            vm.Folder = folder;
            return Task.FromResult(vm);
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
            if (ReportItem != null)
                SpanScope = ReportItem.IncludeChildFolders;
        }

        public override void RunReport()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = Guid.Empty + Folder.Key,
                ViewModelFactory = async () =>
                {
                    return await OutputReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ScheduledReportItemViewModel.CommonName);
                }
            });
        }

        public override void SetScheduledReportData()
        {
            ReportItem = new LocalMetadata("OutputReport")
            {
                IncludeChildFolders = SpanScope,
            };

            JobDefinition = null;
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

        public async override Task Export()
        {
            try
            {
                Exporting = true;
                var outputReport = new Reports.ReportLogic.OutputReportLogic(new WebApi.Wrapper.Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "KeepObjects", Folder);
                dynamic logicParams = outputReport.CreateOutputReportPerams(SpanScope, "", "");
                dynamic people = await outputReport.LoadData(logicParams);
                System.Collections.Generic.List<dynamic> data = people;
                await GlobalContext.UnLoadedExport(data, ReportName ?? Properties.Resources.Output_Summary_Report);
                Exporting = false;
            }
            catch (Exception ex)
            {
                Exporting = false;
                DXMessageBox.Show(GlobalContext.HandleException(ex, "OutputReportFilterViewModel", "Export"), Properties.Resources.Error, MessageBoxButton.OK,
                    MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }
    }
}
