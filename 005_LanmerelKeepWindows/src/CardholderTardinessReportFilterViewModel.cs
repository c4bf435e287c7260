using Reports.ReportLogic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Core;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for CardholderTardinessReportFilterView.xaml
    /// </summary>
    public partial class CardholderTardinessReportFilterView : UserControl
    {
        public CardholderTardinessReportFilterView()
        {
            InitializeComponent();
            Loaded += async (sender, e) => { await ((PanelViewModel)DataContext).Loaded(); };
            Unloaded += (sender, e) => { ((PanelViewModel)DataContext).Unloaded(); };
        }

        private async void ReportFilterLoaded(object sender, RoutedEventArgs e)
        {
            var model = (CardholderTardinessReportFilterViewModel)DataContext;
            await model.Loaded();
        }

        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            var editor = sender as DevExpress.Xpf.Editors.TextEdit;
            if (editor != null && editor.Name == nameof(DisplayName))
            {
                var model = (CardholderTardinessReportFilterViewModel)DataContext;
                model.ErrorEvent = editor;
                return;
            }
        }
    }

    public partial class CardholderTardinessReportFilterViewModel : BaseReportFilterViewModel<LocalMetadata, PeopleReportFilterView>
    {
        public virtual PeopleFilterType PeopleFilterType { get; set; }
        public virtual bool IsSaved { get; set; }
        public virtual ObservableCollection<AssociationViewModel> BadgeTypes { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AssociationViewModel> AccessLevels { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AssociationViewModel> AssignedPeople { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual DateTime ArrivedAfter { get; set; }

        public CardholderTardinessReportFilterViewModel(LocalMetadata reportItem, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = reportItem;
            CanSchedule = false;
            IsSaved = Job?.Key != null;

            Key = folder.Key + Job?.Key;

            if (showSpanScope)
                if (folder is InstanceInfo)
                    if (GlobalContext.IsEnterpriseInstance(Folder))
                    {
                        var instanceScope = folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope");
                        if (folder.Key == instanceScope?.LinkedObjectKey)
                        {
                            ShowSpanScope = true;
                            SpanScope = true;
                        }
                    }

            if (Job == null)
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person,
                    new CronExpressionViewModel()
                    {
                        DayOfMonth = "*/1",
                        Month = "*",
                        DayOfWeek = "*",
                        Hours = DateTime.Now.Hour.ToString(),
                        Minutes = DateTime.Now.Minute.ToString()
                    }, new DateTime(1,1,1, DateTime.Now.Hour, DateTime.Now.Minute, 0));

                ArrivedAfter = DateTime.Now;
            }
            else
            {
                ScheduledReportItemViewModel = new ScheduledReportItemViewModel();
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null, null);
            }

            SetCaption(Properties.Resources.New + " " + Properties.Resources.Cardholder_Tardiness_Report);
        }

        public static Task<CardholderTardinessReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, LocalMetadata item, bool showSpanScope = false, CronJobInfo job = null)
        {
            var viewModel = ViewModelSource.Create(() => new CardholderTardinessReportFilterViewModel(item, showSpanScope, folder, person, job));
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
            var item = ReportItem;
            if (item != null)
            {
                SpanScope = item.IncludeChildFolders;
                PeopleFilterType = item.PeopleFilter;
                ArrivedAfter = item.ArrivedAfter;
                HidePersonDetails = item.HidePersonalInfo;
            }
        }

        public async Task LoadScheduledReportDataAsync()
        {
            var item = ReportItem;

            if (item != null)
            {
                IEnumerable<BaseInfo> t;
                if (PeopleFilterType == PeopleFilterType.AssignedPeople &&
                    item.ForKeys.Any())
                {
                    t = await GlobalContext.Client.GetByIdsAsync(item.ForKeys);
                    AssignedPeople = new ObservableCollection<AssociationViewModel>(
                        t.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
                else if (PeopleFilterType == PeopleFilterType.AccessLevels && item.ForKeys.Any())
                {
                    t = await GlobalContext.Client.GetByIdsAsync(item.ForKeys);
                    AccessLevels = new ObservableCollection<AssociationViewModel>(
                        t.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
                else if (PeopleFilterType == PeopleFilterType.BadgeType && item.ForKeys.Any())
                {
                    t = await GlobalContext.Client.GetByIdsAsync(item.ForKeys);
                    BadgeTypes = new ObservableCollection<AssociationViewModel>(
                        t.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
            }
        }

        public override void RunReport()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = new Guid() + Folder.Key,
                ViewModelFactory = async () => await CardholderTardinessReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ScheduledReportItemViewModel.CommonName),
            });
        }

        public override void SetScheduledReportData()
        {
            var item = new
                LocalMetadata("CardholderTardiness")
                {
                    HidePersonalInfo = HidePersonDetails,
                    IncludeChildFolders = SpanScope,
                    PeopleFilter = PeopleFilterType,
                    ArrivedAfter = ArrivedAfter,
                    ForKeys = (PeopleFilterType == PeopleFilterType.AssignedPeople) ? AssignedPeople?.Where(y => y.Item != null).Select(x => x?.Item.Key).ToArray()
                                    : PeopleFilterType == PeopleFilterType.AccessLevels? AccessLevels?.Where(y => y.Item != null).Select(x => x?.Item.Key).ToArray()
                                    : BadgeTypes?.Where(y => y.Item != null).Select(x => x?.Item.Key).ToArray()
                };
            ReportItem = item;
            JobDefinition = null;

            IsSaved = true;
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

        public override async Task Export()
        {
            try
            {
                Exporting = true;

                var folderKeys = (await GlobalContext.ConvertPersonFilters(PeopleFilterType,
                    PeopleFilterType == PeopleFilterType.AccessLevels ? AccessLevels :
                            PeopleFilterType == PeopleFilterType.BadgeType ? BadgeTypes :
                            AssignedPeople,
                    Folder)).ToArray();

                var rl = new CardholderTardinessReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "Events", Folder);
                var tardinessParams = rl.CreateCardholderTardinessReportParams(HidePersonDetails, SpanScope, folderKeys, new List<string>
                {
                    GlobalContext.AccessDeniedEventType.Key,
                    GlobalContext.IntegrationServiceAccessDenied?.Key,
                    GlobalContext.IntegrationServiceAccessGranted?.Key,
                    GlobalContext.AccessGrantedEventType?.Key,
                }.Where(x => x != null).ToArray(), ArrivedAfter, TimeZoneInfo.Local, "", "");
                List<object> rbReport = await rl.LoadData(tardinessParams, true);
                await GlobalContext.UnLoadedExport(rbReport, ReportName ?? Properties.Resources.Cardholder_Tardiness_Report);
                Exporting = false;
            }
            catch (Exception ex)
            {
                Exporting = false;
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(CardholderTardinessReportFilterViewModel), nameof(Export)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
