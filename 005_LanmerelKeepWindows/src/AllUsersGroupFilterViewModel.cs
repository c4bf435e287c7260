using System;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Reports.ReportLogic;
using Lanmerel.Keep.JobRunner.Jobs;
using DevExpress.Xpf.Grid;
using CsvHelper.Configuration;
using CsvHelper;
using System.Collections.Generic;
using System.Linq;
using Reports.ReportItemModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Office.Utils;
using Reports;

namespace Lanmerel.Keep.Windows
{
    public class AllUsersGroupFilterViewModel : BaseReportFilterViewModel<AllUsersByGroupMetadata, PeopleReportFilterView>
    {
        public virtual bool IsSaved { get; set; }

        public virtual ObservableCollection<AssociationViewModel> AvailableGroups {get;set;} = new(); 

        public AllUsersGroupFilterViewModel(AllUsersByGroupMetadata item, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            this.Folder = folder;
            this.ReportItem = item;

            this.CanSchedule = this.Folder is InstanceInfo;

            this.Key = this.Folder.Key + Job?.Key;
            this.IsSaved = Job?.Key != null;

            if (showSpanScope && this.Folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(this.Folder))
            {
                if (this.Folder.Key == this.Folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey)
                {
                    this.ShowSpanScope = true;
                    this.SpanScope = true;
                }
            }

            if (Job == null)
            {
                this.ScheduledReportItemViewModel = new();
                this.ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new() { DayOfMonth = @"*/1", Month = "*", DayOfWeek = "*", Hours = DateTime.Now.Hour.ToString(), Minutes = DateTime.Now.Minute.ToString()}, new(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 00));
            }
            else
            {
                this.ScheduledReportItemViewModel = new();
                this.ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null, null);
            }


            this.SetCaption($"{Lanmerel.Keep.Windows.Properties.Resources.New} {Lanmerel.Keep.Windows.Properties.Resources.All_Users_By_Group_Report}");
        }

        public static Task<AllUsersGroupFilterViewModel> Create(FolderInfo folder, PersonInfo person, AllUsersByGroupMetadata item, bool showSpanScope = false, CronJobInfo job = null)
        {
            var viewModel = ViewModelSource.Create(() => new AllUsersGroupFilterViewModel(item, showSpanScope, folder, person, job));
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        public override async Task Export()
        {
            try
            {
                this.Exporting = true;

                AllUsersByGroup allUsersByGroup = new AllUsersByGroup(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "KeepObjects", this.Folder);

                dynamic parameters = allUsersByGroup.CreateAllUserForGroupReportPerams(this.HidePersonDetails, this.SpanScope, this.ReportItem.Groups, "", "");

                List<object> data = await allUsersByGroup.LoadData(parameters);
                await GlobalContext.UnLoadedExport(data, this.ReportName ?? Lanmerel.Keep.Windows.Properties.Resources.All_Users_By_Group_Report);
                this.Exporting = false;
            }
            catch (Exception ex)
            {
                this.Exporting = false;

                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AllUsersGroupFilterViewModel), nameof(Export)), Lanmerel.Keep.Windows.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK);
                return;
            }            
        }

        public override async Task<JobDefinitionInfo> GetJobDefinition()
        {
            var instance = this.Folder as InstanceInfo;

            if (instance != null)
            {
                return (await GlobalContext.Client.GetJobDefinitionsAsync(instance)).SingleOrDefault(x => x.AssemblyFileName == "AllUsersByGroup.dll");
            }
            return null;
        }

        public override bool HasErrors()
        {
            if (this.IsScheduledReport && string.IsNullOrWhiteSpace(this.ScheduledReportItemViewModel.CommonName))
            {
                this.Error = true;
                ErrorEvent.DoValidate();
                return true;
            }            
           
            if(this.AvailableGroups == null )
            {
                DXMessageBox.Show("No Groups Filtered", Lanmerel.Keep.Windows.Properties.Resources.Error, MessageBoxButton.OKCancel, MessageBoxImage.Stop);
                return true;
            }

            return false;
        }

        public async Task LoadScheduledReportDataAsync()
        {
            if(this.ReportItem is AllUsersByGroupMetadata allUsersByGroupReport)
            {
                this.SpanScope = allUsersByGroupReport.IncludeChildFolders;

                this.HidePersonDetails = allUsersByGroupReport.HidePersonalInfo;

                this.AvailableGroups = allUsersByGroupReport.Groups != null && allUsersByGroupReport.Groups.Any() ? 
                    new  ObservableCollection<AssociationViewModel>((await GlobalContext.Client.GetByIdsAsync(allUsersByGroupReport.Groups)).Select(x =>
                        new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>()) : new();
            }
        }

        public override void RunReport()
        {
            DevExpress.Mvvm.Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = Guid.Empty.ToString() + this.Folder.Key,
                ViewModelFactory = async () => await AllUsersByGroupViewModel.Create(this.Folder, new GenericInfo(), this.ReportItem, this.ScheduledReportItemViewModel.CommonName)
            });
        }

        public override void SetScheduledReportData()
        {
            this.ReportItem = new AllUsersByGroupMetadata
            {
                IncludeChildFolders = this.SpanScope,
                HidePersonalInfo = this.HidePersonDetails,
                Groups = this.AvailableGroups
                    .Where(x => x.Item != null)
                    .Select(x => x.Item?.Key).ToArray(),
            };

            this.JobDefinition = new JobDefinitionInfo() { AssemblyFileName = "AllUsersByGroup.dll", CommonName = "All Users By Group Report", Monikers = new Lanmerel.Keep.WebApi.Model.MonikerItem[] { new() { Namespace = "Lanmerel.JobDefinitions", Nickname = "AllUsersByGroupReport" } } };
        }

        protected override async Task Initialize()
        {
            if (this.ReportItem != null && this.ScheduledReportItemViewModel.CronJob.Key != null)
            {
                this.LoadScheduledReportData();
                await LoadScheduledReportDataAsync();

                await this.ScheduledReportItemViewModel.LoadRecipients();
            }
        }

        public override void LoadScheduledReportData()
        {
            if(this.ReportItem is AllUsersByGroupMetadata metadata)
            {
                this.SpanScope = metadata.IncludeChildFolders;
            }
        }
    }
}
