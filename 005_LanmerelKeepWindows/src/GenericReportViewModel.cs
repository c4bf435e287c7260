using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Flurl.Http;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public abstract class GenericReportViewModel<T> : GenericDocumentViewModel<GenericInfo, ReportModel>
    {
        public String SecondaryKey { get; set; } = DateTime.Now.Ticks.ToString();
        public virtual ObservableCollection<T> ReportData { get; set; } = new ObservableCollection<T>();

        public override string Key => CommonName + Folder.Key + SecondaryKey;


        public GenericReportViewModel(GenericInfo generic) : base(generic)
        {
        }

        public virtual bool IsCustomFormSelected
        {
            get { return GetProperty(() => IsCustomFormSelected); }
            set { SetProperty(() => IsCustomFormSelected, value); }
        }
        public virtual String CustomColumnHeader
        {
            get { return GetProperty(() => CustomColumnHeader); }
            set { SetProperty(() => CustomColumnHeader, value); }
        }
        public Client StreamingClient { get; set; }
        public AggregateStream AggStream { get; set; }
        public IEnumerable<BsonDocument> Buckets { get; set; }
        public virtual bool ExportEnabled { get; set; }
        public Int32 Entries { get; set; }
        public ReportMetadataBase ReportItem { get => GetGenericProperty(() => ReportItem); set => SetGenericProperty(() => ReportItem, value); }
        public Type ReportMetadataType { get => GetGenericProperty(() => ReportMetadataType); set => SetGenericProperty(() => ReportMetadataType, value); }
        public virtual Boolean ScheduleSupported { get; set; }
        //Check is this feature is enabled in the current context
        public virtual bool CanSchedule => ReportItem != null && Folder is InstanceInfo;
        protected ReportFilterModel[] ReportFilter { get; set; }
        protected Boolean SpanScope { get; set; }
        public virtual Boolean IsGenerating
        {
            get { return GetProperty(() => IsGenerating); }
            set { SetProperty(() => IsGenerating, value); RaisePropertyChanged(() => ShowLoading); }
        }

        public override Boolean ShowLoading => IsLoaded && IsGenerating;

        public abstract Task LoadData();

        public async Task GenerateReport()
        {
            try
            {
                if (GlobalContext.Client.TokenResponse.ExpiresUtc < DateTime.UtcNow)
                {
                    throw new FlurlHttpException(new HttpCall(), "Access Token Expired.", null);
                }
                if (ReportData.Any() && DXMessageBox.Show(Properties.Resources.You_are_about_to_generate_a_new_report_the_data_curently_displayed_may_be_changed, Properties.Resources.Warning, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK)
                {
                    return;
                }

                IsGenerating = true;
                ReportData.Clear();
                await LoadData();
                IsGenerating = false;
            }
            catch (FlurlHttpException ex)
            {
                DXMessageBox.Show(ex.Message, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                IsGenerating = false;
                Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "GenericReportViewModel", "GenerateReportsContainerNodeViewModel"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                IsGenerating = false;
                Close();
            }
        }
    }
}
