using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class ReportNameReportViewModel : GenericDocumentViewModel<GenericInfo, ReportModel>
    {
        public class ReportItemViewModel<T> : ViewModelBase
        {
            public T ReportBaseItem { get; set; }
        }
        public class ReportNameItemViewModel : ReportItemViewModel<BaseInfo> {}

        public override string Key { get => CommonName + Folder.Key; }
        public ReportFilterViewModel ReportFilterViewModel { get; set; }
        public ReportMetadataBase ReportItem { 
            get => GetGenericProperty(() => ReportItem); 
            set => SetGenericProperty(() => ReportItem, value);
        }
        public Type ReportMetadataType
        {
            get => GetGenericProperty(() => ReportMetadataType);
            set => SetGenericProperty(() => ReportMetadataType, value);
        }
        public virtual bool CanSchedule => ReportItem != null && Folder is InstanceInfo;
        public virtual bool ScheduleSupported { get; set; }
        public virtual bool IsGenerating
        {
            get => GetProperty(() => IsGenerating);
            set
            {
                SetProperty(() => IsGenerating, value);
                RaisePropertyChanged(() => ShowLoading);
            }
        }
        public override bool ShowLoading => IsLoaded && IsGenerating;
        public virtual ObservableCollection<ReportNameItemViewModel> ReportData { get; set; } = new();

        public ReportNameReportViewModel(GenericInfo item) : base(item) {}

        public static Task<ReportNameReportViewModel> Create(FolderInfo folder, GenericInfo report, ReportMetadataBase reportItem, Type reportMetadatType) 
        {
            var result = ViewModelSource.Create(() => new ReportNameReportViewModel(report));
            result.Caption = result.CommonName ?? Properties.Resources.New_Report;
            result.ReportItem = reportItem;
            result.ReportMetadataType = reportMetadatType;
            result.CaptionImage = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            result.Folder = folder;
            return Task.FromResult(result);
        }

        protected override async Task Initialize()
        {
            try
            {
                PersonInfo person = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);
                ScheduleSupported = person != null && GlobalContext.IsUsingMqtt;
            }
            catch
            {
                ScheduleSupported = false;
            }
        }

        public override Task Saving()
        {
            return Task.CompletedTask;
        }

        public async Task GenerateReport()
        {
            if (ReportData.Any() && DevExpress.Xpf.Core.DXMessageBox.Show(Properties.Resources.You_are_about_to_generate_a_new_report_the_data_curently_displayed_may_be_changed
                , Properties.Resources.Warning, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning) != System.Windows.MessageBoxResult.OK)
            {
                return;
            }

            ReportFilterViewModel = ReportFilterViewModel.ShowDialog(Folder, new ReportFilterModel[] { }, false);

            if (ReportFilterViewModel.ButtonResult == PromptButtons.Ok)
            {
                IsGenerating = true;
                ReportData.Clear();
                await LoadData();
                ConsumeData();
                IsGenerating = false;
            }
        }

        public async Task ScheduleReport()
        {
            ReportFilterViewModel = new ReportFilterViewModel();

            if (ReportData.Any() && DevExpress.Xpf.Core.DXMessageBox.Show(Properties.Resources.You_are_about_to_generate_a_new_report_the_data_curently_displayed_may_be_changed
                , Properties.Resources.Warning, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning) != System.Windows.MessageBoxResult.OK)
            {
                return;
            }

            if (ScheduleSupported)
            {
                InstanceInfo item = (InstanceInfo)(object)Folder;
                ReportFilterModel[] reportFilterModels = new ReportFilterModel[] { };
                PersonInfo person = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);

                ReportFilterViewModel = ReportFilterViewModel.ShowDialog(item, reportFilterModels, person, ReportItem, ReportMetadataType, false);
                Caption = CommonName;

                if (ReportFilterViewModel.ButtonResult == PromptButtons.Ok)
                {
                    IsDirty = false;
                    Close();
                }
            }
        }

        public async Task LoadData()
        {
            await Task.CompletedTask;
        }

        public void ConsumeData()
        {
        }

        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ReportData) && 
                e.PropertyName != nameof(ReportFilterViewModel) && 
                e.PropertyName != nameof(IsGenerating))
                base.OnPropertyChanged(sender, e);
        }
    }
}
