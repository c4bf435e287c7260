using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Printing;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    [POCOViewModel]
    public class AllPeopleAccessLevelFilterViewModel : BaseReportFilterViewModel<LocalMetadata, PeopleReportFilterView>
    {
        public virtual bool IsSaved { get; set; }
        public AllPeopleAccessLevelFilterViewModel(LocalMetadata item, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = item;

            CanSchedule = folder is InstanceInfo;
            Key = folder.Key + Job?.Key;
            IsSaved = Job?.Key != null;

            if (showSpanScope && folder is InstanceInfo i && GlobalContext.IsEnterpriseInstance(Folder))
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
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new CronExpressionViewModel {
                    DayOfMonth = "*/1",
                    Month = "*",
                    DayOfWeek = "*",
                    Hours = DateTime.Now.Hour.ToString(),
                    Minutes = DateTime.Now.Minute.ToString(),
                },new DateTime(1,1,1,DateTime.Now.Hour,DateTime.Now.Minute, 0));
            }
            else
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null, default);
            }

            SetCaption($"{Properties.Resources.New} {Properties.Resources.All_People_For_Access_Level_Report}");
        }

        public static Task<AllPeopleAccessLevelFilterViewModel> Create(FolderInfo folder, PersonInfo person, LocalMetadata item, bool showSpanScope = false, CronJobInfo job = null) 
        { 
            var r = ViewModelSource.Create(() => new AllPeopleAccessLevelFilterViewModel(item, showSpanScope, folder, person, job));
            r.Folder = folder;
            return Task.FromResult(r);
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
            if (string.IsNullOrEmpty(AccessLevelKey))
            {
                DXMessageBox.Show(Properties.Resources.Please_select_an_access_level);
                return true;
            }
            return false;
        }
        public override void LoadScheduledReportData()
        {
            var localItem = ReportItem;
            if (localItem != null) {
                SpanScope = localItem.IncludeChildFolders;
                CustomFormKey = CustomForms?.SingleOrDefault(x => x.ApplicationName == localItem.CustomForm)?.Key;
                CustomFormProperty = CustomFormProperty = CustomForm != null && localItem.CustomFormProperty != null ? CustomFormProperties.SingleOrDefault(x => x.Property == localItem.CustomFormProperty) : default;
                AccessLevelKey = localItem.AccessLevelKey;
                HidePersonDetails = localItem.HidePersonalInfo;
            }
        }
        public override void RunReport()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = $"{Guid.Empty}{Folder.Key}",
                ViewModelFactory = async () => await AllPeopleAccessLevelViewModel.Create(
                                        folder: Folder,
                                        report: new GenericInfo(),
                                        reportItem: ReportItem,
                                        commonName: ScheduledReportItemViewModel.CommonName),
            });
        }
        public override void SetScheduledReportData()
        {
            ReportItem = new LocalMetadata("PeopleForAccessLevel")
            {
                IncludeChildFolders = SpanScope,
                CustomForm = CustomForm?.ApplicationName,
                CustomFormProperty = CustomFormProperty?.Property,
                AccessLevelKey = AccessLevelKey,
                HidePersonalInfo = HidePersonDetails
            };
            JobDefinition = null;
        }
        protected override async Task Initialize()
        {
            CustomForms = await GlobalContext.LoadCustomForms(Folder);
            await LoadAccessLevels();
            if (ReportItem != null && ScheduledReportItemViewModel.CronJob.Key != null)
            {
                LoadScheduledReportData();
                await ScheduledReportItemViewModel.LoadRecipients();
            }
        }
        public async Task LoadAccessLevels()
        {
            try
            {
                var query = "{ '_t':'AccessLevel'}";
                var searchStream = SearchStream.Create(
                    client: new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, userAgent: GlobalContext.USER_AGENT),
                    Folder,
                    query,
                    SpanScope);

                var tmp = await searchStream.ToListAsync();
                AccessLevels = new ObservableCollection<AccessLevelInfo>(tmp.Select(x => (AccessLevelInfo)x));
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        public virtual string AccessLevelKey { get; set; }
        public virtual ObservableCollection<AccessLevelInfo> AccessLevels { get; set;}

        public async override Task Export()
        {
            try
            {
                Exporting = true;
                var reportLogic = new AllPeopleForAccessLevelReportLogic(
                    new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, userAgent: GlobalContext.USER_AGENT),
                    "KeepObjects",
                    Folder);
                List<object> reportData = await reportLogic
                    .LoadData(reportLogic
                    .CreateAllPeopleForAccessLevelReportPerams(HidePersonDetails,
                                                                SpanScope,
                                                                AccessLevelKey,
                                                                CustomForm != null,
                                                                "",
                                                                "",
                                                                CustomFormProperty?.Property,
                                                                CustomForm?.ApplicationName));
                await GlobalContext.UnLoadedExport(reportData, ReportName ?? Properties.Resources.Show_All_People_For_Selected_Access_Level);

                Exporting = false;
            }
            catch (Exception ex)
            {
                Exporting = false;
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AllPeopleAccessLevelViewModel), nameof(Export)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
