/*
 * Builds and runs an output report for one folder. Create makes the view model through the
 * DevExpress POCO factory and sets its report item, caption, icon and folder. LoadData fetches
 * rows through OutputReportLogic with a fresh Client built from GlobalContext, then maps them into
 * OutputReportItemModel rows in ReportData. Close releases the streaming members before the base
 * class closes.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class OutputReportViewModel : GenericReportViewModel<Reports.ReportItemModel.OutputReportItemModel>
    {
        public string Collection = "KeepObjects";
        protected OutputReportViewModel(GenericInfo generic) : base(generic) { }
        /// <summary>
        /// Nothing here awaits, so the result is wrapped in a completed task. For example,
        /// commonName "Pump" gives the caption "Pump " followed by the Report resource text.
        /// </summary>
        public static Task<OutputReportViewModel> Create(FolderInfo folder, GenericInfo report, LocalMetadata reportItem, string commonName)
        {
            // The constructor is protected because ViewModelSource creates the POCO proxy
            // subclass.
            var result = ViewModelSource.Create(() => new OutputReportViewModel(report));
            result.ReportItem = reportItem;
            result.Caption = !string.IsNullOrEmpty(commonName)
                    ? commonName + " " + Keep.Windows.Properties.Resources.Report
                    : Keep.Windows.Properties.Resources.Output_Summary_Report;
            result.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            result.Folder = folder;
            return Task.FromResult(result);
        }
        protected override async Task Initialize()
        {
            try {
                await GenerateReport();
            }
            catch (Exception e) {
                // Failures in report generation are only written to the console, so they never
                // reach the caller.
                Console.WriteLine(e);
            }
        }
        public override async Task LoadData()
        {
            var report = new Reports.ReportLogic.OutputReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);
            // The cast through object treats ReportItem as LocalMetadata and throws
            // InvalidCastException if it is another type.
            var perams = report.CreateOutputReportPerams(((LocalMetadata)(object)ReportItem).IncludeChildFolders, "", "");
            List<dynamic> reportData = await report.LoadData(perams);
            // Only the mapping is inside the try, so errors from LoadData itself pass to the
            // caller.
            try {
                // Each row is dynamic, so its members bind at runtime, and a missing member throws
                // into the catch below.
                ReportData = new ObservableCollection<Reports.ReportItemModel.OutputReportItemModel>(reportData.Select(x => new Reports.ReportItemModel.OutputReportItemModel()
                {
                    Output = x.Output,
                    Address = x.Address,
                    Downstream = x.Downstream,
                    Controller = x.Controller,
                    Tags = x.Tags,
                }));
            }
            catch (Exception e) {
                DXMessageBox.Show(GlobalContext.HandleException(e, "OutputReportViewModel", "LoadData"), Keep.Windows.Properties.Resources.Error,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public override Task Saving()
        {
            return Task.CompletedTask;
        }
        public override void Close()
        {
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
    }
}
