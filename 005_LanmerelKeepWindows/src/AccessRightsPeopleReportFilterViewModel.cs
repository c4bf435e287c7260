using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using FolderInfo = Lanmerel.Keep.WebApi.Model.FolderInfo;

namespace Lanmerel.Keep.Windows
{
    public class AccessRightsPeopleReportFilterViewModel : BaseReportFilterViewModel<LocalMetadata, PeopleReportFilterView>
    {
        public virtual ObservableCollection<AssociationViewModel> AssignedPeople { get; set; } = new();

        public virtual bool ActiveAccessLevelsOnly { get; set; }

        public virtual bool IsSaved { get; set; }

        public AccessRightsPeopleReportFilterViewModel(LocalMetadata item, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = item;

            CanSchedule = folder is InstanceInfo;
            IsSaved = Job?.Key != null;
            Key = folder.Key + Job?.Key;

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
                ScheduledReportItemViewModel.LoadScheduledReport(
                    true,
                    null,
                    person,
                    new CronExpressionViewModel() 
                    { 
                        DayOfMonth = "*/1",
                        Month = "*",
                        DayOfWeek = "*",
                        Hours = DateTime.Now.Hour.ToString(),
                        Minutes = DateTime.Now.Minute.ToString()
                    },
                    new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 0));
            }
            else
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(
                    false,
                    Job);
            }

            SetCaption(Resources.New + " " + Resources.Access_Rights_for_Person_Report);
        }

        public static Task<AccessRightsPeopleReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, LocalMetadata item, bool showSpanScope= false, CronJobInfo job = null) 
        {
            var viewModel = ViewModelSource.Create(() => new AccessRightsPeopleReportFilterViewModel(item, showSpanScope, folder, person, job));
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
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
            if (ReportItem is LocalMetadata item)
            {
                SpanScope = item.IncludeChildFolders;
                CustomFormKey = CustomForms?.SingleOrDefault(x => x.ApplicationName == item.CustomForm)?.Key;
                CustomFormProperty = CustomFormProperty = CustomForm != null && item.CustomFormProperty != null 
                    ? CustomFormProperties.SingleOrDefault(x => x.Property == item.CustomFormProperty) : null;
                ActiveAccessLevelsOnly = item.ActiveAccessLevelsOnly;
                HidePersonDetails = item.HidePersonalInfo;
            }
        }

        public async Task LoadScheduledReportDataAsync()
        {
            if (ReportItem is LocalMetadata item)
            {
                AssignedPeople = item.ForKeys?.Length>0 
                                 ? new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetByIdsAsync(item.ForKeys))
                                                                                  .Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>()) :
                                   new ObservableCollection<AssociationViewModel>(); 
            }
        }

        public override void RunReport()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Guid.Empty.ToString() + Folder.Key,
                ViewModelFactory = async () =>
                    await AccessRightsPeopleReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ScheduledReportItemViewModel.CommonName)
            });
        }

        public override async Task Export()
        {
            try
            {
                Exporting = true;

                var assignedPersonKeys = await GlobalContext.ConvertPersonFilters(PeopleFilterType.People, AssignedPeople, Folder);
                var client = new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, userAgent: GlobalContext.USER_AGENT);
                
                AccessRightsForPeople PeopleReport = new AccessRightsForPeople(client, "KeepObjects", Folder);
                var reportParams = PeopleReport.CreateAccessRightsReportPerams(
                                        HidePersonDetails,
                                        SpanScope,
                                        assignedPersonKeys,
                                        CustomForm != null,
                                        ActiveAccessLevelsOnly,
                                        "",
                                        "",
                                        CustomFormProperty?.Property,
                                        CustomForm?.ApplicationName);

                List<object> reportData = await PeopleReport.LoadData(reportParams);
                await GlobalContext.UnLoadedExport(reportData, ReportName ?? "Access Rights For People");
                Exporting = false;
            }
            catch (Exception ex)
            {
                Exporting = false;
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AccessRightsPeopleReportFilterViewModel), "Export"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        protected override async Task Initialize()
        {
            CustomForms = await GlobalContext.LoadCustomForms(Folder);

            if (ReportItem != null && ScheduledReportItemViewModel.CronJob.Key != null)
            {
                LoadScheduledReportData();
                await LoadScheduledReportDataAsync();

                await ScheduledReportItemViewModel.LoadRecipients();
            }
        }
        
        public override void SetScheduledReportData()
        {
            ReportItem = new LocalMetadata("AccessRightsPeople")
            {
                IncludeChildFolders = SpanScope,
                CustomForm = CustomForm?.ApplicationName,
                CustomFormProperty = CustomFormProperty?.Property,
                ForKeys = AssignedPeople?.Select(x => x.Item.Key).ToArray(),
                ActiveAccessLevelsOnly = ActiveAccessLevelsOnly,
                HidePersonalInfo = HidePersonDetails
            };

            JobDefinition = null;
        }
    }
}
