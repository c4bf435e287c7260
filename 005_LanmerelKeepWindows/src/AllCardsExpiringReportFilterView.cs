using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Editors;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Microsoft.CSharp.RuntimeBinder;
using Reports.ReportLogic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// AllCardsExpiringReportFilterView.xaml 的互動邏輯
    /// </summary>
    public partial class AllCardsExpiringReportFilterView : UserControl
    {
        public AllCardsExpiringReportFilterView()
        {
            InitializeComponent();
            Loaded += async (sender, e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (sender, e) => ((PanelViewModel)DataContext).Unloaded();
        }

        private async void ReportFilterLoaded(object sender, RoutedEventArgs e) => await ((AllCardsExpiringReportFilterViewModel)DataContext).Loaded();

        private void OnEditorActivated(object sender, RoutedEventArgs e)
        {
            var editor = sender as TextEdit;
            if (editor is not null)
            {
                if (editor.Name == "DisplayName")
                {
                    ((AllCardsExpiringReportFilterViewModel)DataContext).ErrorEvent = editor;
                }
            }
        }
    }

    public class AllCardsExpiringReportFilterViewModel : BaseReportFilterViewModel<AllCardsExpiringMetadata, AllCardsExpiringReportFilterView>
    {
        public virtual ObservableCollection<AssociationViewModel> BadgeTypes { get; set; } = new();
        public virtual DateTime? ExpiresBefore { get; set; }

        public AllCardsExpiringReportFilterViewModel(AllCardsExpiringMetadata item, bool showSpanScope, FolderInfo folder, PersonInfo person, CronJobInfo Job)
        {
            Folder = folder;
            ReportItem = item;

            CanSchedule = folder is InstanceInfo;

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
                ScheduledReportItemViewModel = new();
                ScheduledReportItemViewModel.LoadScheduledReport(true, null, person, new CronExpressionViewModel()
                {
                    DayOfMonth = "*/1",
                    Month = "*",
                    DayOfWeek = "*",
                    Hours = DateTime.Now.Hour.ToString(),
                    Minutes = DateTime.Now.Minute.ToString()
                },
                new DateTime(1, 1, 1, DateTime.Now.Hour, DateTime.Now.Minute, 00));
            }
            else
            {
                ScheduledReportItemViewModel = new();
                ScheduledReportItemViewModel.LoadScheduledReport(false, Job, null, null, null);
            }

            SetCaption(Properties.Resources.New + " " + Properties.Resources.All_Cards_Expiring_Report);
        }

        public static Task<AllCardsExpiringReportFilterViewModel> Create(FolderInfo folder, PersonInfo person, AllCardsExpiringMetadata item, bool showSpanScope = false, CronJobInfo job = null)
        {
            var vm = ViewModelSource.Create(() => new AllCardsExpiringReportFilterViewModel(item, showSpanScope, folder, person, job));

            vm.Folder = folder;

            return Task.FromResult(vm);
        }

        async public override Task Export()
        {
            try
            {
                Exporting = true;

                var logic = new AllCardsExpiringReportLogic(new Lanmerel.Keep.WebApi.Wrapper.Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), "KeepObjects", Folder);

                dynamic _params = logic.CreateAllCardsExpiringReportParams(
                HidePersonDetails,
                SpanScope,
                TimeZoneInfo.Local,
                ReportItem.BadgeTypes,
                ReportItem.ExpiresBefore,

                "",
                null,
                null);

                dynamic data = await logic.LoadData(_params);
                List<dynamic> collection = data;

                await GlobalContext.UnLoadedExport(collection, ReportName ?? Properties.Resources.All_Cards_Expiring_Report);

                Exporting = false;
            }
            catch (Exception err)
            {
                Exporting = false;

                var resourceManager = GlobalContext.HandleException(err, nameof(AllCardsExpiringReportFilterViewModel), nameof(Export));

                DevExpress.Xpf.Core.DXMessageBox.Show(resourceManager, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        async public override Task<JobDefinitionInfo> GetJobDefinition()
        {
            if (Folder is InstanceInfo instance)
            {
                return (await GlobalContext.Client.GetJobDefinitionsAsync(instance)).SingleOrDefault(x => x.AssemblyFileName == "AllCardsExpiring.dll");
            }

            return null;
        }

        public override bool HasErrors()
        {
            if (IsScheduledReport && string.IsNullOrWhiteSpace(ScheduledReportItemViewModel.CommonName))
            {
                this.Error = true;
                ErrorEvent.DoValidate();

                return true;
            }

            return false;
        }

        public override void LoadScheduledReportData()
        {
            var saveData = ReportItem;

            if (saveData is not null)
            {
                ExpiresBefore = saveData.ExpiresBefore;
                SpanScope = saveData.IncludeChildFolders;
                HidePersonDetails = saveData.HidePersonalInfo;
            }
        }

        async public Task LoadScheduledReportDataAsync()
        {
            var saveData = ReportItem;

            if (saveData is not null)
            {
                if (saveData.BadgeTypes != null && saveData.BadgeTypes.Any())
                {
                    var selectedBadgeTypes = await GlobalContext.Client.GetByIdsAsync(saveData.BadgeTypes);

                    BadgeTypes = new ObservableCollection<AssociationViewModel>(selectedBadgeTypes.Select(x => new AssociationViewModel(x, true)) ?? new List<AssociationViewModel>());
                }
            }
        }

        public override void RunReport()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = Guid.Empty.ToString() + Folder.Key,
                ViewModelFactory = async () => await AllCardsExpiringReportViewModel.Create(Folder, new GenericInfo(), ReportItem, ReportItem.GetType(), ScheduledReportItemViewModel.CommonName),
            });
        }

        public override void SetScheduledReportData()
        {
            ReportItem = new()
            {
                ExpiresBefore = ExpiresBefore,

                BadgeTypes = BadgeTypes.Select(x => x.Item.Key).ToArray(),

                IncludeChildFolders = SpanScope,

                HidePersonalInfo = HidePersonDetails,
            };

            JobDefinition = new()
            {
                AssemblyFileName = "AllCardsExpiring.dll",
                CommonName = "AllCardsExpiringReport",
                Monikers = new MonikerItem[]
                {
                        new()
                        {
                            Namespace = "Lanmerel.JobDefinitions",
                            Nickname = "AllCardsExpiringReport"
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

                await LoadScheduledReportDataAsync();

                await ScheduledReportItemViewModel.LoadRecipients();
            }
        }
    }
}
