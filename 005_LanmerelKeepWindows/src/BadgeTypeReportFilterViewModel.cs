using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.JobRunner.Jobs;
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
    public class BadgeTypeReportFilterViewModel : BaseReportFilterViewModel<BadgeTypeMetadata, BadgeTypeReportFilterView>
    {
        public virtual bool IsSaved { get; set; }

        public BadgeTypeReportFilterViewModel(BadgeTypeMetadata item, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = item;
            CanSchedule = folder is InstanceInfo;
            IsSaved = Job?.Key is not null;
            Key = folder.Key + Job?.Key;

            if (showSpanScope && folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder))
            {
                if (folder.Key == folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey)
                {
                    ShowSpanScope = true;
                    SpanScope = true;
                }
            }

            if (Job is null)
            {
                ScheduledReportItemViewModel = new();
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person,
                    cron: new CronExpressionViewModel() { DayOfMonth = "*/1", Month = "*", DayOfWeek = "*", Hours = DateTime.Now.Hour.ToString(), Minutes = DateTime.Now.Minute.ToString() },
                    start: new(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0));
            }
            else
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job);
            }

            SetCaption(Properties.Resources.New + " " + Properties.Resources.Badge_Type_Report);
        }

        public static Task<BadgeTypeReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, BadgeTypeMetadata item, bool showSpanScope = false, CronJobInfo job = null)
        {
            var viewModel = ViewModelSource.Create(() => new BadgeTypeReportFilterViewModel(item, showSpanScope, folder, person, job));
            viewModel.Folder = folder;


            return Task.FromResult(viewModel);
        }

        public async override Task<JobDefinitionInfo> GetJobDefinition()
        {
            if (Folder is InstanceInfo Instance)
            {
                var availableReports = await GlobalContext.Client.GetJobDefinitionsAsync(Instance);
                return availableReports.SingleOrDefault(x => x.AssemblyFileName == "BadgeType.dll");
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
            if (ReportItem is BadgeTypeMetadata badgeType)
            {
                TimeSpanCustomForms = badgeType.CustomFormTimeFrame;
                CustomFormKey = CustomForms?.SingleOrDefault(x => x.ApplicationName == badgeType.CustomForm)?.Key;
                CustomFormProperty = (CustomForm is not null && badgeType.CustomFormProperty is not null) ? CustomFormProperties.SingleOrDefault(x => x.Property == badgeType.CustomFormProperty) : null;
                CustomFormDateTimeFilterType = (badgeType.CustomFormDateFilterType == CustomFormDateFilter.TimeFrame) ? DateTimeFilterType.DateRange : DateTimeFilterType.AllDates;
                SpanScope = badgeType.IncludeChildFolders;
                HidePersonDetails = badgeType.HidePersonalInfo;
            }
        }

        public override void RunReport()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = new Guid().ToString() + Folder.Key,
                ViewModelFactory = async () => await BadgeTypeReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ReportItem.GetType(), ScheduledReportItemViewModel.CommonName)
            });
        }

        public override void SetScheduledReportData()
        {
            ReportItem = new BadgeTypeMetadata()
            {
                CustomFormDateFilterType = (CustomFormDateTimeFilterType == DateTimeFilterType.TimeFrame || CustomFormDateTimeFilterType == DateTimeFilterType.DateRange) ?
                                                    CustomFormDateFilter.TimeFrame : CustomFormDateFilter.AllDates,
                CustomFormTimeFrame = TimeSpanCustomForms,
                CustomForm = CustomForm?.ApplicationName,
                CustomFormProperty = CustomFormProperty?.Property,
                IncludeChildFolders = SpanScope,
                HidePersonalInfo = HidePersonDetails,
            };

            JobDefinition = new JobDefinitionInfo()
            {
                AssemblyFileName = "BadgeType.dll",
                CommonName = "BadgeTypeReport",
                Monikers = new[]
                {
                    new MonikerItem()
                    {
                        Namespace="Lanmerel.JobDefinitions",
                        Nickname = "BadgeTypeReport"
                    }
                }
            };
        }

        protected async override Task Initialize()
        {
            CustomForms = await GlobalContext.LoadCustomForms(Folder);

            if (ReportItem is not null && ScheduledReportItemViewModel.CronJob.Key is not null)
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

                BadgeTypeReportLogic globalReport = new BadgeTypeReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "KeepObjects", Folder);
                dynamic parameters = globalReport.CreateBadgeTypeReportParams(
                                      HidePersonDetails,
                                      SpanScope,
                                      CustomForm != null,
                                      "",
                                      "",
                                      CustomFormProperty?.Property,
                                      CustomForm?.ApplicationName);

                List<object> list = await globalReport.LoadData(parameters);

                await GlobalContext.UnLoadedExport(list, ReportName ?? Properties.Resources.Badge_Type_Report);

                Exporting = false;
            }
            catch (Exception ex)
            {
                Exporting = false;
                DXMessageBox.Show(GlobalContext.HandleException(ex, "BadgeTypeReportFilterViewModel", "Export"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
    }
}
