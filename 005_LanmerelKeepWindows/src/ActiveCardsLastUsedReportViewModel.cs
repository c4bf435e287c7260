/*
 * A report view model that lists active cards and when each was last used. Create builds a
 * DevExpress POCO proxy and sets its caption, report metadata, image and folder. Initialize first
 * turns the metadata's filter choice and keys into Filters, because LoadData passes Filters into
 * the report parameters. It then generates the report. LoadData builds a new Client from the
 * global client's address and token, requests rows from ActiveCardsLastUsedReportLogic, and maps
 * the dynamic rows into ActiveCardsLastUsedReportItemModel entries in ReportData.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class ActiveCardsLastUsedReportViewModel : GenericReportViewModel<ActiveCardsLastUsedReportItemModel>
    {
        public string[] Filters { get; set; }
        /// <summary>
        /// Collection name handed to ActiveCardsLastUsedReportLogic on each load; as a public field
        /// it can be changed before LoadData runs.
        /// </summary>
        public string Collection = "KeepObjects";

        protected ActiveCardsLastUsedReportViewModel(GenericInfo generic) : base(generic) { }

        public static Task<ActiveCardsLastUsedReportViewModel> Create(FolderInfo folder, GenericInfo report, Lanmerel.Keep.JobRunner.Jobs.ActiveCardsLastUsedMetadata reportItem, Type reportMetadatType, string commonName)
        {
            // The constructor is protected, so instances come from ViewModelSource.Create, which
            // returns the POCO proxy rather than a plain instance.
            var viewModel = ViewModelSource.Create(() => new ActiveCardsLastUsedReportViewModel(report));
            // For example, commonName "Lobby" gives "Lobby " followed by Resources.Report, while a
            // null or empty name falls back to the fixed report title.
            viewModel.Caption = !String.IsNullOrEmpty(commonName) ? commonName + " " + Resources.Report : Resources.Active_Cards_Last_Used_Report;
            viewModel.ReportItem = reportItem;
            viewModel.ReportMetadataType = reportMetadatType;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            viewModel.Folder = folder;
            // Nothing here awaits, so the task is returned already completed.
            return Task.FromResult(viewModel);
        }

        protected override async Task Initialize()
        {
            try
            {
                // Filters must be set before any load reads them; an exception from either step is
                // shown through DisplayError instead of propagating.
                await LoadFilters();
                await GenerateReport();
            }
            catch (Exception ex)
            {
                GlobalContext.DisplayError(nameof(ActiveCardsLastUsedReportViewModel), "Initialize", ex);
            }
        }

        public override async Task LoadData()
        {

            // A separate Client is built for each load, copying only the base address, token and
            // user agent from the global client.
            var reportLogic = new ActiveCardsLastUsedReportLogic(new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null, GlobalContext.USER_AGENT), Collection, Folder);
            
            // ReportItem is cast to ActiveCardsLastUsedMetadata on each use, so any other metadata
            // type throws InvalidCastException here.
            var parameters = reportLogic.CreateActiveCardsLastUsedReportParams(
                ((Lanmerel.Keep.JobRunner.Jobs.ActiveCardsLastUsedMetadata)ReportItem).HidePersonalInfo,
                ((Lanmerel.Keep.JobRunner.Jobs.ActiveCardsLastUsedMetadata)ReportItem).IncludeChildFolders,
                ((Lanmerel.Keep.JobRunner.Jobs.ActiveCardsLastUsedMetadata)ReportItem).DaysNotUsed,
                Filters,
                "",
                "");

            // This await sits outside the try below, so failures while loading reach the caller,
            // such as Initialize, rather than the message box.
            List<dynamic> reportData = await reportLogic.LoadData(parameters);

            try
            {
                // Members are read from dynamic rows, so a missing member throws at runtime; the
                // catch shows the error, and ReportData is left unchanged because the assignment
                // never happens.
                ReportData = new ObservableCollection<ActiveCardsLastUsedReportItemModel>(reportData.Select(x=> new ActiveCardsLastUsedReportItemModel()
                {
                    Person = x.Person,
                    DisplayCardNumber = x.DisplayCardNumber,
                    EncodedCardNumber = x.EncodedCardNumber,
                    LastUsedDays = x.LastUsedDays,
                    LastUsed = x.LastUsed,
                    LastEvent = x.LastEvent,
                    Reader = x.Reader,
                    Tags = x.Tags,
                    WorkEmail = x.WorkEmail,
                    WorkPhone = x.WorkPhone
                }));
            }
            catch (Exception e)
            {
                global::DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(e, nameof(ActiveCardsLastUsedReportViewModel), "LoadData"), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.MessageBoxResult.OK);
            }
        }

        public async Task LoadFilters()
        {
            var metadata = (Lanmerel.Keep.JobRunner.Jobs.ActiveCardsLastUsedMetadata)ReportItem;
            // In this branch FilterByKeys must be non-null, since Any is called on it directly;
            // only the else branch handles null.
            if (metadata.FilterBy == Lanmerel.Keep.JobRunner.Jobs.ActiveCardsLastUsedFilters.Certificates || metadata.FilterBy == Lanmerel.Keep.JobRunner.Jobs.ActiveCardsLastUsedFilters.Persons)
            {
                if (metadata.FilterByKeys.Any())
                {
                    var associationViewmodelList = (await GlobalContext.Client.GetByIdsAsync(metadata.FilterByKeys)).Select(x => new AssociationViewModel(x, true));

                    // For Persons and Certificates, the selected keys are fetched and turned into
                    // filter strings for the folder.
                    Filters = await GlobalContext.ConvertPersonFilters(metadata.FilterBy == Lanmerel.Keep.JobRunner.Jobs.ActiveCardsLastUsedFilters.Persons ? PeopleFilterType.People : PeopleFilterType.Certificates, associationViewmodelList, Folder);
                }
                else
                {
                    // No selected keys gives an empty array rather than null.
                    Filters = new string[0];
                }
            }
            else
            {
                // Access level and badge type keys become the keys of their people (none for a null
                // key list), as the filter screen's Export does.
                Filters = await GlobalContext.ConvertPersonFilters(metadata.FilterBy == Lanmerel.Keep.JobRunner.Jobs.ActiveCardsLastUsedFilters.AccessLevels ? PeopleFilterType.AccessLevels : PeopleFilterType.BadgeType,
                    (metadata.FilterByKeys == null ? new string[0] : metadata.FilterByKeys).Select(x => new AssociationViewModel { Key = x }), Folder);
            }
        }

        public override Task Saving()
        {
            // This report has nothing to save, so the method completes at once.
            return Task.CompletedTask;
        }

        public override void Close()
        {
            // The streaming client is dropped and AggStream is disposed if it exists, before the
            // base close runs.
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
    }
}
