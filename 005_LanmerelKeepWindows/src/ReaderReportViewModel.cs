/*
 * Shows a summary report of readers for a folder, as a view model built on the generic report
 * base. Create builds the instance through a DevExpress POCO proxy and sets its report item,
 * caption, icon and folder. LoadData asks ReaderSummaryReportLogic for dynamic rows from the
 * "KeepObjects" collection and copies each row's fields into a typed item in ReportData. Close
 * drops the streaming client and disposes the aggregate stream before the base class closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Wrapper;


namespace Lanmerel.Keep.Windows
{
    public class ReaderReportViewModel : GenericReportViewModel<ReaderReportItemModel>
    {
        /// <summary>
        /// Collection name passed to the report logic in LoadData.
        /// </summary>
        public string Collection = "KeepObjects";

        /// <summary>
        /// Protected so that callers go through Create, which wraps the instance in a
        /// ViewModelSource proxy.
        /// </summary>
        protected ReaderReportViewModel(GenericInfo generic) : base(generic) { }

        public static Task<ReaderReportViewModel> Create(FolderInfo folder, GenericInfo report, LocalMetadata reportItem, string commonName)
        {
            var vm = ViewModelSource.Create(() => new ReaderReportViewModel(report));
            vm.ReportItem = reportItem;
            // For commonName "Lobby" the caption is "Lobby " followed by Resources.Report; a null
            // or empty name uses the reader summary caption.
            vm.Caption = !string.IsNullOrEmpty(commonName) ? $"{commonName} {Resources.Report}" : Resources.Reader_Summary_Report;
            vm.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            vm.Folder = folder;
            // Nothing here is awaited, so an already completed task is returned.
            return Task.FromResult(vm);
        }

        protected override async Task Initialize()
        {
            try
            {
                await GenerateReport();
            }
            catch (Exception e)
            {
                // A failure in GenerateReport is only written to the console; the user sees no
                // error.
                Console.WriteLine(e);
            }
        }

        public override async Task LoadData()
        {
            var readerReportingLogic = new ReaderSummaryReportLogic(new WebApi.Wrapper.Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);
            // ReportItem must be a LocalMetadata, and the cast runs outside the try below. The two
            // extra arguments are passed as empty strings.
            dynamic reportParams = readerReportingLogic.CreateReaderReportPerams(((LocalMetadata)ReportItem).IncludeChildFolders, string.Empty, string.Empty);
            List<dynamic> items = await readerReportingLogic.LoadData(reportParams);
            try
            {
                // Fields are bound at runtime on dynamic rows, so a row without one of these
                // members throws here. The catch then shows an error and ReportData keeps its
                // previous value.
                ReportData = new ObservableCollection<ReaderReportItemModel>(items.Select(x => new ReaderReportItemModel
                {
                    Reader = x.Reader,
                    Downstream = x.Downstream,
                    Controller = x.Controller,
                    AccessMode = x.AccessMode,
                    AntiPassbackTimeout = x.AntiPassbackTimeout,
                    DorveviaReaderAccessMethods = x.DorveviaReaderAccessMethod,
                    DorveviaAntiPassbackType = x.DorveviaAntiPassbackType,
                    ReaderType = x.ReaderType,
                    OfflineAccessMethod = x.OfflineAccessMethod,
                    ElevatorType = x.ElevatorType,
                    Tags = x.Tags,
                }));
            }
            catch (Exception recordsEx)
            {
                DXMessageBox.Show(
                    GlobalContext.HandleException(recordsEx, nameof(ReaderReportViewModel), nameof(LoadData)),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand,
                    MessageBoxResult.OK);
            }
        }


        public override Task Saving()
        {
            // This report has nothing to save.
            return Task.CompletedTask;
        }

        public override void Close()
        {
            // The streams are released before base.Close runs.
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
    }
}
