using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Scheduler.Drawing;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class VARLicenseReportFilterViewModel : BaseReportFilterViewModel<LocalMetadata, PeopleReportFilterView>
    {
        public virtual bool IsSaved { get; set; }

        public VARLicenseReportFilterViewModel(LocalMetadata reportItem,
            bool showSpanScope,
            FolderInfo folder,
            PersonInfo person,
            CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = reportItem;
            CanSchedule = false;
            Key = folder.Key + Job?.Key;
            IsSaved = Job?.Key != null;

            if (showSpanScope == true && folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder) == true)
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
                ScheduledReportItemViewModel.LoadScheduledReport(isNew: true, cronJob: null, person: person,
                    cron: new CronExpressionViewModel()
                    {
                        DayOfMonth = "*/1",
                        Month = "*",
                        DayOfWeek = "*",
                        Hours = DateTime.Now.Hour.ToString(),
                        Minutes = DateTime.Now.Minute.ToString()
                    },
                    start: new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0));
            }
            else
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(isNew: false, cronJob: Job);
            }
            SetCaption(Properties.Resources.New + " " + Properties.Resources.VAR_License_Report);
        }

        public static Task<VARLicenseReportFilterViewModel> Create(
            FolderInfo folder, 
            PersonInfo person, 
            LocalMetadata item,
            bool showSpanScope = false, 
            CronJobInfo job = null)
        {
            var vm = ViewModelSource.Create(() => new VARLicenseReportFilterViewModel(item, showSpanScope, folder, person, job));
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
            if (IsScheduledReport == true && string.IsNullOrWhiteSpace(ScheduledReportItemViewModel.CommonName))
            {
                Error = true;
                ErrorEvent.DoValidate();

                return true;
            }
            return false;
        }

        public override void LoadScheduledReportData()
        {
            var saveData = ReportItem as LocalMetadata;
            if (saveData is not null)
            {
                SpanScope = saveData.IncludeChildFolders;
            }
        }

        public override void RunReport()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = new Guid().ToString() + Folder.Key,
                ViewModelFactory = async () => await VARLicenseReportViewModel.Create(
                        Folder,
                        new GenericInfo(),
                        ReportItem, ScheduledReportItemViewModel.CommonName)
            });
        }

        public override void SetScheduledReportData()
        {
            ReportItem = new LocalMetadata("VARLicenseReport")
            {
                IncludeChildFolders = SpanScope
            };
            JobDefinition = null;
        }

        protected override async Task Initialize()
        {
            CustomForms = await GlobalContext.LoadCustomForms(Folder);
            if (this.ReportItem != null && ScheduledReportItemViewModel.CronJob.Key != null)
            {
                this.LoadScheduledReportData();
                await ScheduledReportItemViewModel.LoadRecipients();
            }
        }

        public override async Task Export()
        {
            try
            {
                Exporting = true;

                var reportLogic = new Reports.ReportLogic.VARLicenseReportLogic(
                    new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT),
                    "KeepObjects", Folder);

                var param = reportLogic.CreateVARLicenseReportParams(SpanScope, false); // single instance or all instances under root
                List<object> result = await reportLogic.LoadData(param);

                var data = await reportLogic.JoinData(result);
                

                //Export/Saving
                await GlobalContext.UnLoadedExport(data, ReportName ?? Properties.Resources.VAR_License_Report);

                Exporting = false;
            }
            catch (Exception e)
            {
                Exporting = false;
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(e, nameof(InputReportFilterViewModel), nameof(Export)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

    }
}
