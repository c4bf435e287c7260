using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Wrapper;
using Reports.ReportLogic;

namespace Lanmerel.Keep.Windows
{
    public class AccessRightsReadersReportFilterViewModel : BaseReportFilterViewModel<LocalMetadata, PeopleReportFilterView>
    {
        public virtual bool IsSaved { get; set; } = false;

        public virtual ObservableCollection<AssociationViewModel> AssignedReaders { get; set; } = new ObservableCollection<AssociationViewModel>();

        public AccessRightsReadersReportFilterViewModel(LocalMetadata item, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = item;
            CanSchedule = folder is InstanceInfo;
            IsSaved = Job?.Key != null;
            Key = folder.Key + Job?.Key;
            if (showSpanScope && folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder) && folder.Key == folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey)
            {
                ShowSpanScope = true;
                SpanScope = true;
            }
            if (Job == null)
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                var dateTimeNow = DateTime.Now;
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new CronExpressionViewModel() { DayOfMonth = "*/1", Month = "*", DayOfWeek = "*", Hours = dateTimeNow.Hour.ToString(), Minutes = dateTimeNow.Minute.ToString() }, new DateTime(1, 1, 1, dateTimeNow.Hour, dateTimeNow.Minute, 0));
            }
            else
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job);
            }
            SetCaption(Properties.Resources.New + " " + Properties.Resources.Access_Rights_for_Reader_Report);
        }

        public static Task<AccessRightsReadersReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, LocalMetadata item, bool showSpanScope = false, CronJobInfo job = null)
        {
            var instance = ViewModelSource.Create(() => new AccessRightsReadersReportFilterViewModel(item, showSpanScope, folder, person, job));
            instance.Folder = folder;
            return Task.FromResult(instance);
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
            if (ReportItem is LocalMetadata localMetadata)
            {
                CustomFormKey = CustomForms?.SingleOrDefault(x => x.ApplicationName == localMetadata.CustomForm)?.Key;
                CustomFormProperty = CustomForm != null && localMetadata.CustomFormProperty != null ? CustomFormProperties.SingleOrDefault(x => x.Property == localMetadata.CustomFormProperty) : null;
                SpanScope = localMetadata.IncludeChildFolders;
                HidePersonDetails = localMetadata.HidePersonalInfo;
            }
        }

        public async Task LoadScheduledReportDataAsync()
        {
            if (ReportItem is LocalMetadata localMetadata)
            {
                AssignedReaders = localMetadata.Readers is not { Length: not 0 } ? new ObservableCollection<AssociationViewModel>() : new ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetByIdsAsync(localMetadata.Readers)).Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
            }
        }

        public override void RunReport()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = new Guid().ToString() + Folder.Key,
                ViewModelFactory = async () => await AccessRightsReadersReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ScheduledReportItemViewModel.CommonName)
            });
        }

        public override void SetScheduledReportData()
        {
            ReportItem = new LocalMetadata("AccessRightsReader")
            {
                IncludeChildFolders = SpanScope,
                Readers = AssignedReaders.Select(x => x.Item.Key).ToArray(),
                CustomForm = CustomForm?.ApplicationName,
                CustomFormProperty = CustomFormProperty?.Property,
                HidePersonalInfo = HidePersonDetails
            };
            JobDefinition = null;
        }

        protected override async Task Initialize()
        {
            CustomForms = await GlobalContext.LoadCustomForms(Folder);
            if (ReportItem is not null && ScheduledReportItemViewModel.CronJob.Key is not null)
            {
                LoadScheduledReportData();
                await LoadScheduledReportDataAsync();
                await ScheduledReportItemViewModel.LoadRecipients();
            }
        }

        public override async Task Export()
        {
            try
            {
                Exporting = true;
                AccessRightsReadersReportLogic reportLogic = new(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "KeepObjects", Folder);
                var perams = reportLogic.CreateAccessRightsReadersReportPerams(HidePersonDetails, SpanScope, CustomForm != null, AssignedReaders.Select(x => x.Item.Key).ToArray(), "", "", CustomFormProperty?.Property, CustomForm?.ApplicationName);
                List<object> report = await reportLogic.LoadData(perams);
                await GlobalContext.UnLoadedExport(report, ReportName ?? Properties.Resources.Access_Rights_for_Reader_Report);
                Exporting = false;
            }
            catch (Exception ex)
            {
                Exporting = false;
                _ = DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AccessRightsReadersReportFilterViewModel), nameof(Export)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
    }
}
