using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Reports.ReportLogic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// A view model implementing the POCO (Plain Old CLR Object) pattern. http://msdn.microsoft.com/en-us/magazine/dn630645.aspx
    /// Methods, properties and events used by this class will be associated with the view model of the same type as the POCO view model when the application is compiled.
    /// See http://community.devexpress.com/blogs/xpffundamentals/archive/2015/11/09/implicit-mvvm-a-great-way-to-keep-your-viewmodel-pure.aspx
    /// Learn more on http://community.devexpress.com/blogs/xpffundamentals/archive/2013/12/16/mvvm-made-easy-with-devexpress.aspx
    /// </summary>
    public class AllCardsAccessLevelFilterViewModel : BaseReportFilterViewModel<AllCardsByAccessLevelMetadata, PeopleReportFilterView>
    {
        public virtual Boolean IsSaved { get; set; }

        public virtual Boolean ActiveCardsOnly { get; set; }
        public virtual Boolean ShowPeopleWithoutCards { get; set; }

        public AllCardsAccessLevelFilterViewModel(AllCardsByAccessLevelMetadata item, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = item;
            CanSchedule = Folder is InstanceInfo;
            Key = folder.Key + Job?.Key;
            IsSaved = Job?.Key != null;

            if (showSpanScope && Folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder))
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
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new CronExpressionViewModel{DayOfMonth = "*/1",Month = "*", DayOfWeek = "*", Hours = DateTime.Now.Hour.ToString(), Minutes = DateTime.Now.Minute.ToString()}, new DateTime(1,1,1,DateTime.Now.Hour,DateTime.Now.Minute,0));
            }
            else
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null, null);
            }
            SetCaption(Properties.Resources.New + " " + Properties.Resources.All_Cards_by_Access_Level_Report);
        }

        public static Task<AllCardsAccessLevelFilterViewModel> Create(FolderInfo folder, PersonInfo person, AllCardsByAccessLevelMetadata item, bool showSpanScope = false, CronJobInfo job = null)
        {
            var viewModel = ViewModelSource.Create(() => new AllCardsAccessLevelFilterViewModel(item, showSpanScope, folder, person, job));
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        public override async Task<JobDefinitionInfo> GetJobDefinition()
        {
            if (Folder is InstanceInfo instance)
            {
                return (await GlobalContext.Client
                    .GetJobDefinitionsAsync(instance)).SingleOrDefault(x => x.AssemblyFileName == "AllCardsByAccessLevel.dll");
            }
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
            var report = ReportItem;
            if (report != null)
            {
                SpanScope = report.IncludeChildFolders;
                ActiveCardsOnly = report.ActiveCardsOnly;
                ShowPeopleWithoutCards = report.ShowPeopleWithoutCards;
                HidePersonDetails = report.HidePersonalInfo;
            }
        }

        public override void RunReport()
        {
            Messenger.Default.Send(new ShowDocumentRequest { Key = Guid.Empty.ToString() + Folder.Key, ViewModelFactory = async () =>
            {
                return await AllCardsByAccessLevelViewModel.Create(Folder, new GenericInfo(), ReportItem, ScheduledReportItemViewModel.CommonName);
            } });
        }

        public override void SetScheduledReportData()
        {
            ReportItem = new AllCardsByAccessLevelMetadata
            {
                IncludeChildFolders = SpanScope,
                ActiveCardsOnly = ActiveCardsOnly,
                ShowPeopleWithoutCards = ShowPeopleWithoutCards,
                HidePersonalInfo = HidePersonDetails
            };

            JobDefinition = new JobDefinitionInfo
            {
                AssemblyFileName = "AllCardsByAccessLevel.dll",
                CommonName = "AllCardsByAccessLevelReport",
                Monikers = new[]
                {
                    new MonikerItem
                    {
                        Namespace = "Lanmerel.JobDefinitions",
                        Nickname = "AllCardsByAccessLevelReport"
                    }
                }
            };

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

                var report = new AllCardsForAccessLevel(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, userAgent: GlobalContext.USER_AGENT), "KeepObjects", Folder);
                
                var param = report.CreateAllCardsReportPerams(HidePersonDetails, SpanScope,ActiveCardsOnly , ShowPeopleWithoutCards, "", "");

                List<object> data = await report.LoadData(param);
                 
                await GlobalContext.UnLoadedExport(data,ReportName ?? Windows.Properties.Resources.All_Cards_by_Access_Level_Report);

                Exporting = false;
            }
            catch (Exception ex)
            {
                Exporting = false;
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AllCardsAccessLevelFilterViewModel), nameof(Export)),
                        Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
    }
}
