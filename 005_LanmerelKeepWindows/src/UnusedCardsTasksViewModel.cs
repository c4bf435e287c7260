using Lanmerel.Keep.WebApi.Model;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm.Native;
using Lanmerel.Keep.WebApi.Wrapper;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.JobRunner.Jobs;

namespace Lanmerel.Keep.Windows
{
    public class UnusedCardsTasksViewModel : BaseReportFilterViewModel<DisasbleUnusedCardsMetadata, PeopleReportFilterView>
    {

        public virtual DisableActions CardMode { get; set; }

        public virtual string TimeFrameString { get; set; }

        public virtual bool IsSaved { get; set; }

        public UnusedCardsTasksViewModel(DisasbleUnusedCardsMetadata reportItem, 
            bool showSpanScope,
            FolderInfo folder,
            PersonInfo person,
            CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = reportItem;
            CanSchedule = true;
            Key = folder.Key + Job?.Key;
            IsSaved = Job?.Key != null;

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
            SetCaption(Properties.Resources.New + " Unused Card Task");
        }

        public static Task<UnusedCardsTasksViewModel> Create(
            FolderInfo folder, 
            PersonInfo person, 
            DisasbleUnusedCardsMetadata item,
            bool showSpanScope = false, 
            CronJobInfo job = null)
        {
            var vm = ViewModelSource.Create(() => new UnusedCardsTasksViewModel(item, showSpanScope, folder, person, job));
            vm.Folder = folder;
            return Task.FromResult(vm);
        }

        public override async Task<JobDefinitionInfo> GetJobDefinition()
        {
            if (Folder is InstanceInfo folder)
                return (await GlobalContext.Client.GetJobDefinitionsAsync(folder))
                    .SingleOrDefault(x => x.AssemblyFileName == "DisableUnusedCards.dll");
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
            if (string.IsNullOrEmpty(TimeFrameString))
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(Properties.Resources.Time_Frame_cannot_be_empty, Properties.Resources.Error, MessageBoxButton.OKCancel, MessageBoxImage.Error);
            }
            return false;
        }

        public override void LoadScheduledReportData()
        {
            var saveData = ReportItem;
            if (saveData is not null)
            {
                CardMode = saveData.Action;
                TimeFrameString = saveData.TimeFrame;
            }
        }

        public override void RunReport()
        {
        }

        public override void SetScheduledReportData()
        {
            ReportItem = new DisasbleUnusedCardsMetadata()
            {
                Action = CardMode,
                TimeFrame = TimeFrameString
            };
            JobDefinition = new JobDefinitionInfo
            {
                AssemblyFileName = "DisableUnusedCards.dll",
                CommonName = "DisableUnusedCards",
                Monikers = new MonikerItem[]
                {
                    new MonikerItem() { Namespace = "Lanmerel.JobDefinitions", Nickname = "DisableUnusedCards" }
                }
            };
        }

        protected override async Task Initialize()
        {
            if (this.ReportItem != null && ScheduledReportItemViewModel.CronJob.Key != null)
            {
                this.LoadScheduledReportData();
                await ScheduledReportItemViewModel.LoadRecipients();
            }
        }

        public override Task Export()
        {
            return Task.CompletedTask;
        }

    }
}
