using System;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public class AssignedCardsReportFilterViewModel : BaseReportFilterViewModel<LocalMetadata, PeopleReportFilterView>
    {
        public virtual CardStatusType CardStatus { get; set; }
        public virtual DateTime? ExpiresAfter { get; set; }
        public virtual DateTime? ExpiresBefore { get; set; }
        public virtual bool CurrentCardsOnly { get; set; }
        public virtual bool IsSaved { get; set; }

        public AssignedCardsReportFilterViewModel(LocalMetadata reportItem, bool showSpanScope, FolderInfo folder, PersonInfo person , CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = reportItem;
            CanSchedule = false;
            IsSaved = Job?.Key != null;

            Key = folder.Key + Job?.Key;

            if (showSpanScope && folder is InstanceInfo instance && GlobalContext.IsEnterpriseInstance(Folder))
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
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new CronExpressionViewModel() { DayOfMonth = "*/1", Month = "*", DayOfWeek = "*", Hours = DateTime.Now.Hour.ToString(), Minutes = DateTime.Now.Minute.ToString() }, new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0));
            }
            else 
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null, null);
            }

            SetCaption(Properties.Resources.New + " " + Properties.Resources.All_Assigned_Cards_Report);
        }

        public static Task<AssignedCardsReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, LocalMetadata item, bool showSpanScope = false, CronJobInfo job = null)
        {
            var viewmodel = ViewModelSource.Create(() => new AssignedCardsReportFilterViewModel( item, showSpanScope, folder, person, job));
            viewmodel.Folder = folder;
            return Task.FromResult(viewmodel);
        }

        public override async Task<JobDefinitionInfo> GetJobDefinition()
        {
            await Task.CompletedTask;
            return null;
        }

        public override bool HasErrors()
        {
            if (IsScheduledReport)
            {
                if (string.IsNullOrWhiteSpace(ScheduledReportItemViewModel.CommonName))
                {
                    Error = true;
                    ErrorEvent.DoValidate();
                    return true;
                }
            }

            return false;
        }

        public override void LoadScheduledReportData()
        {
            var Metadata = ReportItem;
            if (Metadata != null)
            {
                CurrentCardsOnly = Metadata.CurrentOnly;
                SpanScope = Metadata.IncludeChildFolders;
                CardStatus = Metadata.CardStatus;
                ExpiresAfter = Metadata.ExpiresAfter;
                ExpiresBefore = Metadata.ExpiresBefore;
                HidePersonDetails = Metadata.HidePersonalInfo;
            }
        }

        public override void RunReport()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = new Guid().ToString() + Folder.Key,
                ViewModelFactory = async () => await AssignedCardsReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ScheduledReportItemViewModel.CommonName)
            });
        }

        public override void SetScheduledReportData()
        {
            ReportItem = new LocalMetadata("AllAssignedCards")
            {
                IncludeChildFolders = SpanScope,
                CurrentOnly = CurrentCardsOnly,
                CardStatus = CardStatus,
                ExpiresAfter = ExpiresAfter,
                ExpiresBefore = ExpiresBefore,
                HidePersonalInfo = HidePersonDetails,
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
                var report = new Reports.ReportLogic.AllAssignedCardsReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "KeepObjects", Folder);
                var result = report.CreateAllAssignedCardsReportPerams(HidePersonDetails, SpanScope, CurrentCardsOnly, (int)CardStatus, TimeZoneInfo.Local, null, ExpiresBefore, expiresAfter: ExpiresAfter);
                var data = await report.LoadData(result);
                await GlobalContext.UnLoadedExport(data, ReportName ?? Properties.Resources.Input_Summary_Report);
                Exporting = false;

            }
            catch (Exception ex)
            {
                Exporting = false;
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, "InputReportFilterViewModel", "Export"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }
    }
}
