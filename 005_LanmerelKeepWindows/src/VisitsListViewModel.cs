/*
 * Keeps a list of visits for one folder and date range, one row per visit with its visitors, and
 * opens visit, visitor and report documents from it. LoadData rebuilds the whole list from the
 * server. RefreshRequired messages for this folder are turned into visit keys and queued on an
 * ActionBlock, which runs UpdateVisit to refresh, add or drop single rows. Folder must be set, as
 * Create does, before loading or handling messages, because both read Folder. FromDate and ToDate
 * bound both paths, and Settings is reloaded on each load and on a settings refresh message.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Windows;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Net.Http;
using DevExpress.Xpf.Grid;
using Image = System.Windows.Controls.Image;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Lanmerel.Keep.Windows
{
    public class VisitsListViewModel : ListViewModel<VisitsListItemViewModel>
    {
        public virtual string SearchText { get; set; }
        
        public bool IsLoading { get; set; }
        public virtual VisitViewViewModel ModifyVisitorsViewModel { get; set; }
        public VisitorManagementSettingsInfo Settings { get; set; }
        
        /// <summary>
        /// Reloads the list for the current dates. It is async void, so callers cannot await the
        /// reload, and LoadData reports its own errors once the view model is initialized.
        /// </summary>
        public async void OnDateChanged()
        {
            await LoadData();
        }
        public virtual DateTime FromDate { get; set; } = DateTime.Today;
        public virtual DateTime ToDate { get; set; } = DateTime.Today;

        public VisitsListViewModel()
        {
            
            // Updates run on the scheduler of the context that constructs the view model. An
            // ActionBlock with default options waits for each async UpdateVisit to finish before
            // it starts the next, so row updates never overlap and run in the order they were
            // posted.
            UpdateVisitActionBlock = new ActionBlock<string>(
                async m => { await UpdateVisit(m); },
                new ExecutionDataflowBlockOptions
                {
                    TaskScheduler = TaskScheduler.FromCurrentSynchronizationContext()
                });

            // Only messages whose FolderKey equals this list's folder are acted on. Failures in
            // any branch, network errors included, go to GlobalContext.HandleException instead of
            // escaping the async handler.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                try
                {
                    // A changed visit is queued directly by its key. Post is called through the
                    // dispatcher, and nothing is queued when DispatcherService is null.
                    if (x.FolderKey == Folder.Key && x.ForType == typeof(VisitInfo)) 
                        DispatcherService?.BeginInvoke(() =>
                            UpdateVisitActionBlock.Post(x.ItemKey));
                    if (x.FolderKey == Folder.Key && x.ForType == typeof(AttendeeInfo))
                    {
                        // A changed attendee is fetched to find the key of its linked "Visit".
                        // SingleOrDefault throws if the attendee has more than one such link, and
                        // that lands in the catch below.
                        var newVisitorVisitKey = (await GlobalContext.Client.GetByIdsAsync(new [] {x.ItemKey}))
                            .FirstOrDefault(y => y is AttendeeInfo)?.ObjectLinks.SingleOrDefault(z => z.Relation == "Visit")?.LinkedObjectKey;

                        var item = ItemsCollection.SingleOrDefault(y => y.Key ==
                                                                        newVisitorVisitKey);
                        // Attendee changes refresh only a visit that is already shown as a row, so
                        // an attendee whose visit is not listed queues nothing.
                        if(item != null) 
                            DispatcherService?.BeginInvoke(() =>
                            UpdateVisitActionBlock.Post(item.Key));

                    }
                    // A settings change replaces Settings with the first settings record for the
                    // folder, or with null when there is none.
                    if (x.FolderKey == Folder.Key && x.ForType == typeof(VisitorManagementSettingsInfo))
                    {
                        //This should only be for Visitors List, so don't worry about specific ItemKey
                        Settings = (await GlobalContext.Client.GetVisitorManagementSettingsInfoAsync(Folder)).FirstOrDefault();
                    }
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, nameof(VisitsListViewModel), nameof(RefreshRequired));
                }
            });
        }

        public static Task<VisitsListViewModel> Create(FolderInfo folder)
        {
            // ViewModelSource.Create builds the DevExpress POCO proxy, which adds change
            // notification to virtual properties such as FromDate and ToDate. Folder is set on the
            // proxy afterwards, and the completed task only wraps this synchronous setup.
            var p = ViewModelSource.Create(() => new VisitsListViewModel()
            {
                Caption = Resources.Visits,
                CaptionImage = DXImageHelper.GetImageSource("/Images/Scheduling/GroupByResource_16x16.png")
            });

            p.Folder = folder;

            return Task.FromResult(p);
        }

        private ActionBlock<string> UpdateVisitActionBlock { get; set; }

        /// <summary>
        /// Each LoadData call increments this value. A load that finds it changed after an await
        /// knows a newer load has started, and it stops.
        /// </summary>
        private int _loadVersion;

        protected override async Task Initialize()
        {
            try
            {
                // A failing first load that LoadData rethrows while IsInitialized is false ends up
                // here. The error is shown in a message box and the view is closed.
                await LoadData();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(VisitsListViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                // Example: load 1 captures 1 and awaits a visitors request. A date change then
                // starts load 2, which captures 2 and clears the rows. When load 1 resumes, 2 !=
                // 1, so it returns without adding its row.
                var version = ++_loadVersion;
                ItemsCollection.Clear();

                // The end of the range is the day after ToDate, so FromDate = ToDate = today asks
                // for visits from today's midnight to tomorrow's midnight. A single page is
                // requested: page 0 with a page size of 1000.
                var roster = await GlobalContext.Client.GetVisitsAsync(Folder,page: 0, pageSize: 1000, dateRangeStarting: FromDate, dateRangeEnding: ToDate.AddDays(1));
                
                // Settings is replaced even by a load that a newer one later overtakes, because
                // the version is only checked inside the loop.
                var settings = (await GlobalContext.Client.GetVisitorManagementSettingsInfoAsync(Folder)).FirstOrDefault();
                Settings = settings;

                // Each visit costs one extra request for its visitors, so load time grows with the
                // number of visits. A load overtaken by a newer one stops adding rows.
                foreach (var visit in roster)
                {
                    var visitors = (await GlobalContext.Client.GetConnectedObjectsAsync(visit, "Visitor")).OfType<AttendeeInfo>();
                    if (version != _loadVersion)
                        return;
                    ItemsCollection.Add(new VisitsListItemViewModel(visit, visitors));
                }

                return;
            }
            catch (Exception e)
            {
                // While IsInitialized is false the error goes back to the caller, such as
                // Initialize. Afterwards it is only reported, and the list keeps the rows added so
                // far.
                if (!IsInitialized)
                    throw;

                IsLoading = false;

                GlobalContext.HandleException(e, nameof(VisitsListViewModel), nameof(LoadData));
            }
        }

        // The range LoadData asks the server for: starting from FromDate up to the day after ToDate.
        private bool IsInRange(VisitInfo visit) => visit != null && visit.StartingOn.ToLocalTime() >= FromDate && visit.StartingOn.ToLocalTime() <= ToDate.AddDays(1);

        public async Task UpdateVisit(string key)
        {
            try
            {
                // IsLoading is set back to false on each exit path below, including the early
                // return and the catch.
                IsLoading = true;
                // A known key refreshes the existing row in place, which keeps its row view model.
                // An unknown key adds a new row. A visit that is gone or starts outside
                // FromDate–ToDate (the range LoadData asks for) loses its row or adds none.
                if (ItemsCollection.Any(x => x.Item.Key == key))
                {
                    var visit =
                        (await GlobalContext.Client.GetByIdsAsync(new[] {key})).FirstOrDefault() as VisitInfo;
                    // IsInRange compares the local start time inclusively at both ends. With
                    // FromDate = ToDate = today, a visit starting exactly at tomorrow's midnight
                    // still keeps its row. A null result from GetByIdsAsync, or an object that is
                    // not a VisitInfo, removes the row.
                    if (!IsInRange(visit))
                    {
                        ItemsCollection.Remove(ItemsCollection.FirstOrDefault(x => x.Item.Key == key));
                        IsLoading = false;
                        return;
                    }
                    // For an existing row all connected objects are fetched and then filtered to
                    // AttendeeInfo. A new row, below, asks only for the "Visitor" relation.
                    var visitors = (await GlobalContext.Client.GetConnectedObjectsAsync(visit)).Where(x => x is AttendeeInfo).OfType<AttendeeInfo>();

                    // The row is looked up again after the awaits, because a LoadData running in
                    // the meantime may have cleared it. In that case nothing is updated.
                    var item = ItemsCollection.FirstOrDefault(x => x.Item.Key == key);

                    if (item != null)
                    {
                        item.Visitors.Clear();
                        foreach (var visitor in visitors)
                        {
                            item.Visitors.Add(new VisitsListItemViewModel.VisitorItem(visitor));
                        }
                        // UpdatePrintTemplate and UpdateItem run only after both the visitor rows
                        // and Item have been replaced.
                        item.Item = visit;
                        item.UpdatePrintTemplate();
                        item.UpdateItem();
                    }
                }
                else
                {
                    var visit =
                        (await GlobalContext.Client.GetByIdsAsync(new[] {key})).FirstOrDefault() as VisitInfo;
                    if (IsInRange(visit))
                    {
                        var visitors = (await GlobalContext.Client.GetConnectedObjectsAsync(visit, "Visitor")).OfType<AttendeeInfo>();

                        ItemsCollection.Add(new VisitsListItemViewModel(visit, visitors));
                    }
                }
                
                IsLoading = false;
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                    throw;

                IsLoading = false;

                GlobalContext.HandleException(e, nameof(VisitsListViewModel), nameof(LoadData));
            }
        }

        
        private async void VisitorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            await Task.CompletedTask;
        }
        
        public void ConfirmVisitor(AttendeeInfo person)
        {
            try
            {
                // With a null person the badge link is null. SingleOrDefault throws when the
                // person has more than one "BadgeType" link, and that error is only reported,
                // without a message box.
                var bge = person?.ObjectLinks.SingleOrDefault(x => x.Relation == "BadgeType");
                
                // The returned dialog view model is kept in ModifyVisitorsViewModel, a virtual
                // property whose changes the POCO proxy reports.
                ModifyVisitorsViewModel = VisitViewViewModel.ShowDialog(bge, person);
            }
            catch (Exception e)
            {
                GlobalContext.HandleException(e, "VisitorsListViewModel", nameof(ConfirmVisitor));
            }
        }
        
        public async Task ModifyVisitor(AttendeeInfo person)
        {
            try
            {
                // Unlike in ConfirmVisitor, a failure here is also shown to the user in a message
                // box.
                await CreateVisitorViewModel.ShowDialog(person, Folder);
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, "VisitorsListViewModel", nameof(ModifyVisitor)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        //Activities
        public void NewVisit()
        {
            // The request carries an empty Key and a factory that, when invoked, builds the visit
            // document for a new VisitInfo in this folder.
            Messenger.Default.Send(
                new ShowDocumentRequest
                {
                    Key = "",
                    ViewModelFactory = async () => await VisitViewModel.Create(
                        new VisitInfo(),
                        Folder)
                });
        }

        public void VisitorLogbook()
        {
            // The report definition is built in memory as a GenericInfo of type "Report", with its
            // settings serialized to JSON in Values. It is only handed to ReportViewModel.Create.
            var newReport = new GenericInfo
            {
                CommonName = Resources.Visitor_List_Logbook_Report + " " + $"({FromDate.ToShortDateString()} - {ToDate.ToShortDateString()})",
                TypeName = "Report",
                InFolderKey = Folder.Key,
                Values = JsonConvert.SerializeObject(
                    new ReportModel
                    {
                        Description = Resources.Generates_a_report_of_all_Visitors_for_a_date_range,
                        ReportType = "Attendee",
                        AssociatedType = "None",
                        NoDuplicates = false,
                        Columns = new[] { "Attendee", "DisplayedCardNumber", "CheckedIn", "CheckedOut", "Status", "VisitName", "HomeEmail", "WorkEmail", "HomePhone", "WorkPhone", "MobilePhone", "Building", "VisitLocation", "Hosts" },
                        DateFilter = "Span",
                        Filters = new[]
                        {
                            new ReportFilterModel
                            {
                                Type = "DateTime"
                            }
                        },
                        DateType = "Day"
                    })
            };
            // The document key joins the caption, which contains the date range, with the folder
            // key, so the same range in the same folder always gives the same key. The end date
            // passed is the day after ToDate, matching the range LoadData loads. ToLocalTime
            // leaves a Local-kind date, such as the default DateTime.Today, unchanged.
            Messenger.Default.Send(
                new ShowDocumentRequest
                {
                    Key = newReport.CommonName + Folder.Key,
                    ViewModelFactory = async () => await ReportViewModel.Create(
                        Folder,
                        newReport,
                        false,
                        new[] {"StartDate:" + FromDate.ToLocalTime().ToLongDateString(), "EndDate:" + ToDate.ToLocalTime().AddDays(1).ToLongDateString()})
                });
        }

        /// <summary>
        /// A null item opens nothing. The visit opens under the row's key in
        /// GlobalContext.CurrentFolder, which is not necessarily this list's Folder.
        /// </summary>
        public void EditVisit(VisitsListItemViewModel item)
        {
            if (item != null)
            {
                Messenger.Default.Send(
                    new ShowDocumentRequest
                    {
                        Key = item.Key,
                        ViewModelFactory = async () => await VisitViewModel.Create(item.Item, GlobalContext.CurrentFolder)
                    });
            }
        }
    }
}
