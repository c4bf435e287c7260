/*
 * Shows an entry-and-exit report for a folder. Create sets up a DevExpress POCO view model with
 * its caption, stored report metadata and folder. Initialize then runs LoadFilters before
 * GenerateReport. LoadFilters turns the stored filter keys into the Filters strings. LoadData
 * passes those strings, with readers, event type keys and dates, to EntryExitLogic, and maps each
 * result row into ReportData. Because LoadData reads Filters, filters must be loaded before data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.Windows;
using Lanmerel.Keep.Windows.Properties;
using Reports.ReportItemModel;
using Flurl.Http;
using Reports.ReportLogic;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class EntryExitReportViewModel : GenericReportViewModel<EntryExitReportItemModel>
    {
        /// <summary>
        /// Typed view of the base ReportItem; the cast throws if the base holds another metadata
        /// type.
        /// </summary>
        public new EntryAndExitMetadata ReportItem { get => (EntryAndExitMetadata)base.ReportItem; set => base.ReportItem = value; }

        /// <summary>
        /// Query filter strings set by LoadFilters; stays null until LoadFilters has run.
        /// </summary>
        public string[] Filters
        {
            get;
            set;
        }
        
        public string Collection = "Events";

        /// <summary>
        /// Protected, so instances come from Create through ViewModelSource rather than direct
        /// construction.
        /// </summary>
        protected EntryExitReportViewModel(GenericInfo generic)
            : base(generic)
        {
        }

        public static Task<EntryExitReportViewModel> Create(FolderInfo folder, GenericInfo report,
            EntryAndExitMetadata reportItem, Type reportMetadatType, string commonName)
        {
            var viewModel = ViewModelSource.Create(() => new EntryExitReportViewModel(report));
            // For example, a commonName of "Lobby" gives "Lobby " followed by the Report resource;
            // a null or empty name uses the default report title.
            viewModel.Caption = !string.IsNullOrEmpty(commonName)
                ? commonName + " " + Resources.Report
                : Resources.Entry_and_Exit_Report;
            viewModel.ReportItem = reportItem;
            viewModel.ReportMetadataType = reportMetadatType;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            viewModel.Folder = folder;
            // Nothing here awaits, so a completed task is returned.
            return Task.FromResult(viewModel);
        }

        protected override async Task Initialize()
        {
            // Any failure in either step goes to DisplayError and is not rethrown, so the report
            // simply stays empty.
            try
            {
                await LoadFilters();
                await GenerateReport();
            }
            catch (Exception e)
            {
                GlobalContext.DisplayError(nameof(EntryExitReportViewModel), nameof(Initialize), e);
            }
        }

        public override async Task LoadData()
        {
            // A separate Client is built from the global client's base address and token.
            EntryExitLogic entryExitLogic = new EntryExitLogic(
                new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, null,GlobalContext.USER_AGENT), Collection, Folder);
            // Null keys are dropped, so the array holds zero, one or two event type keys.
            string[] integrationAndAccessTypes = new string[]
            {
                (GlobalContext.IntegrationServiceAccessGranted as BaseInfo)?.Key,
                (GlobalContext.AccessGrantedEventType as BaseInfo)?.Key
            }.Where(x => x != null).ToArray();
            // Open date bounds widen to DateTime.MinValue and DateTime.MaxValue, so metadata with
            // no dates covers every event.
            dynamic reportPerams = entryExitLogic.CreateEntryExitReportPerams(ReportItem.HidePersonalInfo,
                ReportItem.IncludeChildFolders, Filters, ReportItem.InReaders, ReportItem.OutReaders,
                integrationAndAccessTypes,
                new Tuple<DateTime, DateTime>((ReportItem.StartDate ?? DateTime.MinValue),
                    (ReportItem.EndDate ?? DateTime.MaxValue)), "", "");
            List<object> eventsDto = await entryExitLogic.LoadData(reportPerams, true);
            Console.WriteLine(eventsDto);
            try
            {
                // Rows are dynamic, so a missing member fails only at run time. The collection
                // constructor enumerates at once, so that failure lands in the catch below and
                // ReportData keeps its old value.
                ReportData = new ObservableCollection<EntryExitReportItemModel>(
                    ((IEnumerable<dynamic>)eventsDto).Select(x => new EntryExitReportItemModel()
                    {
                        CommonName = x.CommonName,
                        WorkEmail = x.WorkEmail,
                        WorkPhone = x.WorkPhone,
                        Friday = x.Friday,
                        Monday = x.Monday,
                        Saturday = x.Saturday,
                        Sunday = x.Sunday,
                        Thursday = x.Thursday,
                        Tuesday = x.Tuesday,
                        Wednesday = x.Wednesday,
                        TimeZone = x.ControllerTimeZone
                    }));
            }
            catch (Exception e)
            {
                // Mapping errors are shown in a message box instead of propagating to the caller.
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(EntryExitReportViewModel), nameof(LoadData)),
                    Resources.Error,
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand,
                    System.Windows.MessageBoxResult.OK);
            }
        }

        public async Task LoadFilters()
        {
            // For cardholder or folder filters the stored keys are looked up and converted into
            // query filters; the keys the filter screen stores become the keys of their people, as
            // its Export does (person keys pass through, with null becoming an empty array).
            if (ReportItem.FilterBy == EntryAndExitFilters.Cardholders ||
                ReportItem.FilterBy == EntryAndExitFilters.Folder)
            {
                // Stored keys are resolved to full records before conversion, unlike the branch
                // below.
                var people = (await GlobalContext.Client.GetByIdsAsync(ReportItem.FilterByKeys))
                    .Select(x => new AssociationViewModel(x, true));
                string[] filters = await GlobalContext.ConvertPersonFilters(
                    ReportItem.FilterBy == EntryAndExitFilters.Cardholders
                        ? PeopleFilterType.Cardholders
                        : PeopleFilterType.Folder, people, Folder);

                Filters = filters;
            }
            else
            {
                // AccessLevels and BadgeType map to their own filter types, and any other FilterBy
                // value falls back to People. Keys are wrapped without any lookup.
                Filters = await GlobalContext.ConvertPersonFilters(ReportItem.FilterBy == EntryAndExitFilters.AccessLevels ? PeopleFilterType.AccessLevels : ReportItem.FilterBy == EntryAndExitFilters.BadgeType ? PeopleFilterType.BadgeType : PeopleFilterType.People,
                    (ReportItem.FilterByKeys ?? Array.Empty<string>()).Select(x => new AssociationViewModel { Key = x }), Folder);
            }
        }

        /// <summary>
        /// The report has nothing of its own to save.
        /// </summary>
        public override Task Saving()
        {
            return Task.CompletedTask;
        }

        public override void Close()
        {
            // The streaming client is cleared and the stream disposed before base.Close. The null
            // check covers a stream that was never opened.
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
    }
}
