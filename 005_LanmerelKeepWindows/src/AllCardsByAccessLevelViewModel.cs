/*
 * Builds and fills a cards-by-access-level report view model. The static factory makes the view
 * model through ViewModelSource and sets its caption, icon, report metadata and folder. Initialize
 * awaits GenerateReport. LoadData builds a Client from the global client's address and token,
 * queries the Collection under Folder using the metadata flags, and maps each dynamic row into an
 * item model for ReportData. Close releases stream state before the base close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    // ReSharper disable once UnusedType.Global
    public class AllCardsByAccessLevelViewModel : GenericReportViewModel<AllCardsForAccessLevelItemModel>
    {
        /// <summary>
        /// Collection name handed to the report query in LoadData.
        /// </summary>
        public string Collection = "KeepObjects";

        // ReSharper disable once UnusedMember.Local
        protected AllCardsByAccessLevelViewModel(GenericInfo generic) : base(generic)
        {
        }


        /// <summary>
        /// Returns an already completed task. With commonName "Lobby" the caption is "Lobby " plus
        /// the Report resource; with null or empty it is the default report title.
        /// </summary>
        public static Task<AllCardsByAccessLevelViewModel> Create(FolderInfo folder,GenericInfo report, AllCardsByAccessLevelMetadata reportItem, string commonName)
        {
            var viewModel = ViewModelSource.Create(() => new AllCardsByAccessLevelViewModel(report));
            viewModel.Caption = !string.IsNullOrEmpty(commonName) ? commonName + " " + Properties.Resources.Report : Properties.Resources.All_Cards_by_Access_Level_Report;
            viewModel.ReportItem = reportItem;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                // Any exception is only written to the console and not rethrown, so this task does
                // not fault.
                await GenerateReport();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public override async Task LoadData()
        {
            var report = new AllCardsForAccessLevel(
                new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse,
                    null, GlobalContext.USER_AGENT), Collection, Folder);
            // Each cast throws if ReportItem is not this metadata type; the final two arguments
            // are passed as empty strings.
            var reportPerams = report.CreateAllCardsReportPerams(((AllCardsByAccessLevelMetadata)ReportItem).HidePersonalInfo,((AllCardsByAccessLevelMetadata)ReportItem).IncludeChildFolders,((AllCardsByAccessLevelMetadata)ReportItem).ActiveCardsOnly, ((AllCardsByAccessLevelMetadata)ReportItem).ShowPeopleWithoutCards, "","");
            // This call sits outside the try, so its failures reach the caller instead of the
            // message box.
            List<dynamic> cardData = await report.LoadData(reportPerams);
            Console.WriteLine(cardData);
            try
            {
                // Members are bound at run time on each dynamic row; a missing member throws here
                // and shows the error box, leaving ReportData as it was.
                ReportData = new ObservableCollection<AllCardsForAccessLevelItemModel>(cardData.Select(x => new AllCardsForAccessLevelItemModel
                {
                    Person = x.Person,
                    WorkPhone = x.WorkPhone,
                    WorkEmail = x.WorkEmail,
                    AcessLevel = x.AcessLevel,
                    BadgeType = x.BadgeType,
                    DisplayCardNumber = x.DisplayCardNumber,
                    EncodedCardNumber = x.EncodedCardNumber,
                    Tags = x.Tags
                }));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "AllCardsByAccessLevelViewModel", "LoadData"),
                    Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public override Task Saving()
        {
            // There is nothing to save.
            return Task.CompletedTask;
        }

        public override void Close()
        {
            StreamingClient = null;
            // The null check allows closing when no stream was ever created.
            AggStream?.Dispose();
            base.Close();
        }

       
    }
}
