using DevExpress.Mvvm;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using System.Linq;
using Reports.ReportLogic;
using DevExpress.Mvvm.POCO;
using System;
using System.Collections.Generic;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.Windows.Properties;
using DevExpress.Xpf.Editors;
using Reports.ReportItemModel;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for PeopleReportFilterView.xaml
    /// </summary>
    public partial class PeopleReportFilterView : UserControl
    {
        public PeopleReportFilterView()
        {
            InitializeComponent();
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }

        private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
            await ((PeopleReportFilterViewModel)DataContext).Loaded();
        }

        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            var textEdit = sender as TextEdit;
            if (textEdit != null && textEdit.Name == nameof(DisplayName))
            {
                ((PeopleReportFilterViewModel)DataContext).ErrorEvent = textEdit;
            }
        }
    }

    public class PeopleReportFilterViewModel : BaseReportFilterViewModel<PeopleMetadata, PeopleReportFilterView>
    {
        public virtual bool IsSaved { get; set; }

        public PeopleReportFilterViewModel(PeopleMetadata item, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            this.Folder = folder;
            ReportItem = item;
            this.CanSchedule = folder is InstanceInfo;
            IsSaved = Job?.Key != null;
            Key = folder.Key + Job?.Key;

            if (showSpanScope && folder is InstanceInfo && GlobalContext.IsEnterpriseInstance(Folder))
            {
                var pscope = folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectKey;
                if (folder.Key == pscope)
                {
                    ShowSpanScope = true;
                    SpanScope = true;
                }
            }

            if (Job == null) // new report
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new CronExpressionViewModel()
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
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null, null);
            }

            SetCaption(Resources.New_People_Report);
        }

        public static Task<PeopleReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, PeopleMetadata item, bool showSpanScope = false, CronJobInfo job = null)
        {
            var viewModel = ViewModelSource.Create(() => new PeopleReportFilterViewModel(item, showSpanScope, folder, person, job));
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        public override async Task<JobDefinitionInfo> GetJobDefinition()
        {
            if (Folder is InstanceInfo instance)
            {
                var jobs = await GlobalContext.Client.GetJobDefinitionsAsync(instance);
                return jobs.SingleOrDefault(x => x.AssemblyFileName == "People.dll");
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
            if (ReportItem is PeopleMetadata item)
            {
                TimeSpanCustomForms = item.TimeFrame;
                CustomFormKey = CustomForms?.SingleOrDefault(x => x.ApplicationName == item.CustomForm)?.Key;
                CustomFormProperty = (CustomForm != null && item.CustomFormProperty != null)
                    ? CustomFormProperties.SingleOrDefault(x => x.Property == item.CustomFormProperty) : null;
                CustomFormDateTimeFilterType = item.CustomFormDateFilterType == CustomFormDateFilter.TimeFrame ?
                    DateTimeFilterType.TimeFrame : DateTimeFilterType.DateRange;
                SpanScope = item.IncludeChildFolders;
                HidePersonDetails = item.HidePersonalInfo;
            }
        }

        public override void RunReport()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = Guid.Empty + Folder.Key,
                ViewModelFactory = async () =>
                {
                    return await PeopleReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ReportItem.GetType(), this.ScheduledReportItemViewModel.CommonName);
                }
            });
        }

        public override void SetScheduledReportData()
        {
            ReportItem = new PeopleMetadata()
            {
                CustomFormDateFilterType = CustomFormDateTimeFilterType == DateTimeFilterType.TimeFrame || CustomFormDateTimeFilterType == DateTimeFilterType.DateRange ?
                CustomFormDateFilter.TimeFrame : CustomFormDateFilter.Year,
                TimeFrame = TimeSpanCustomForms,
                CustomForm = this.CustomForm?.ApplicationName,
                CustomFormProperty = CustomFormProperty?.Property,
                IncludeChildFolders = SpanScope,
                HidePersonalInfo = HidePersonDetails
            };

            JobDefinition = new JobDefinitionInfo()
            {
                AssemblyFileName = "People.dll",
                CommonName = "PeopleReport",
                Monikers = new MonikerItem[]
                {
                    new MonikerItem()
                    {
                        Namespace = "Lanmerel.JobDefinitions",
                        Nickname = "PeopleReport"
                    }
                }
            };
        }

        protected override async Task Initialize()
        {
            // Load data needed for UI 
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
                PersonReportLogic PRL = new PersonReportLogic(GlobalContext.Client, "KeepObjects", Folder);
                dynamic pars = PRL.CreatePersonReportPerams(ReportItem.HidePersonalInfo, ReportItem.IncludeChildFolders, (ReportItem.CustomForm != null), "", "", ReportItem.CustomFormProperty, ReportItem.CustomForm);
                List<object> report = await PRL.LoadData(pars);
                await GlobalContext.UnLoadedExport(report, ReportName ?? Resources.People_Report);

                Exporting = false;
            }
            catch (Exception ex)
            {
                Exporting = false;
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, "PeopleReportFilterViewModel", "Export"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }
    }
}
