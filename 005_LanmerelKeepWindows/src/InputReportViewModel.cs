/*
 * Builds and fills an input report view model for one folder. The static Create method sets up a
 * DevExpress POCO proxy with its report item, caption, icon and folder. LoadData queries the
 * KeepObjects collection through a new Client that reuses the global connection settings. It then
 * maps each returned dynamic row into an InputReportItemModel that is bound as ReportData. Close
 * releases the streaming resources before the base teardown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public class InputReportViewModel : GenericReportViewModel<InputReportItemModel>
    {
        /// <summary>
        /// Shadows the base property with a cast, so the getter throws InvalidCastException if the
        /// base holds anything other than a LocalMetadata.
        /// </summary>
        public new LocalMetadata ReportItem { get => (LocalMetadata)base.ReportItem; set => base.ReportItem = value; }

        public String Collection = "KeepObjects";

        protected InputReportViewModel(GenericInfo generic) : base(generic) { }

        public static Task<InputReportViewModel> Create(FolderInfo folder, GenericInfo report, LocalMetadata reportItem,
            string commonName)
        {
            // The constructor is protected, so this proxy factory is the way to get an instance.
            var viewmodel = ViewModelSource.Create(() => new InputReportViewModel(report));
            viewmodel.ReportItem = reportItem;

            // For example, commonName "Door" gives "Door " followed by the Report resource, while
            // null or "" falls back to the summary caption.
            viewmodel.Caption = !string.IsNullOrEmpty(commonName)
                ? $"{commonName} {Properties.Resources.Report}"
                : Properties.Resources.Input_Summary_Report;

            viewmodel.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");

            viewmodel.Folder = folder;

            return Task.FromResult(viewmodel);
        }



        protected override async Task Initialize()
        {
            try
            {
                await GenerateReport();
            }
            catch (Exception e) { Console.WriteLine(e); }
        }

        public override async Task LoadData()
        {
            InputReportLogic reportLogic = new InputReportLogic(new Client(GlobalContext.Client.BaseAddress,
                GlobalContext.Client.TokenResponse,
                null,
                GlobalContext.USER_AGENT), Collection, Folder);

            // Only the child-folder flag comes from the report item; the other two parameters are
            // passed as empty strings.
            var reportPerams = reportLogic.CreateInputReportPerams(ReportItem.IncludeChildFolders, "", "");

            List<dynamic> observableCollection = await reportLogic.LoadData(reportPerams);

            try
            {
                // Rows are dynamic, so a missing member or a failed enum cast throws at run time
                // and is shown in the message box below.
                ReportData = new ObservableCollection<InputReportItemModel>(observableCollection.Select(x => new InputReportItemModel()
                {
                    Input = x.Input,
                    Address = x.Address,
                    Behavior = (Behaviour)x.Behaviour,
                    Debounce = x.Debounce,
                    Downstream = x.Downstream,
                    Controller = x.Controller,
                    Reader = x.Reader,
                    LatchMode = (LatchMode)x.LatchMode,
                    EntryDelay = x.EntryDelay,
                    ExitDelay = x.ExitDelay,
                    Tags = x.Tags
                }));
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, "InputReportViewModel", "LoadData"),
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Nothing is saved; completing at once lets callers await it.
        /// </summary>
        public override Task Saving()
        {
            return Task.CompletedTask;
        }

        public override void Close()
        {
            // The client reference is dropped and the stream disposed before base.Close runs.
            StreamingClient = null;
            AggStream?.Dispose();

            base.Close();
        }
    }
}
