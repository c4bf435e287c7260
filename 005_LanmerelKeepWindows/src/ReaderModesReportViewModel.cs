/*
 * Builds a report with one row per reader mode, showing each row's schedule, action and access
 * method for the readers in the current folder. GenerateReport drives the work: it clears the
 * rows, lets LoadReaders fetch the folder's readers and record their link keys, then runs
 * LoadControllers, LoadTriggers, LoadDefaultModes and LoadReaderModes, and lastly has
 * AddReportData flatten everything into rows. The steps share state through the Readers,
 * Controllers and Triggers properties, so LoadReaders must finish before the others read the keys
 * it stored. Each loader catches its own exceptions and shows a message box, and generation then
 * goes on with whatever did load.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using System;
using DevExpress.Mvvm;
using Lanmerel.Keep.Dorvevia.Actions;
using Lanmerel.Keep.WebApi.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Data.Filtering;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.Windows.Properties;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Report document view model whose rows are produced on demand by GenerateReport rather than
    /// loaded when the document opens.
    /// </summary>
    public class ReaderModesReportViewModel : GenericDocumentViewModel<GenericInfo, ReportModel>
    {
        #region Properties

        /// <summary>
        /// Cleared and refilled in place on each generation, so observers get collection change
        /// notifications instead of a new instance.
        /// </summary>
        public virtual ObservableCollection<ReaderModesReportItemViewModel> ReportData { get; set; } = new ObservableCollection<ReaderModesReportItemViewModel>();
        /// <summary>
        /// Replaced with a new collection by LoadReaders; the later loaders change its items in
        /// place.
        /// </summary>
        public virtual ObservableCollection<ReaderModeDataItem> Readers { get; set; } = new ObservableCollection<ReaderModeDataItem>();
        /// <summary>
        /// Holds the controller objects linked from the loaded readers, replaced whole on each
        /// generation.
        /// </summary>
        public virtual List<DorveviaControllerInfo> Controllers { get; set; } = new List<DorveviaControllerInfo>();
        /// <summary>
        /// Searched by AddReportData to find the trigger that links each row's mode as its
        /// "Procedure".
        /// </summary>
        public virtual List<HgTriggerInfo> Triggers { get; set; } = new List<HgTriggerInfo>();
        
        public ReportFilterViewModel ReportFilterViewModel { get; set; }

        /// <summary>
        /// Joins the report name with the folder key, so the same report opened for two folders
        /// gets two keys; e.g. "Modes" and "F1" give "ModesF1", and a null CommonName adds nothing.
        /// </summary>
        public override string Key
        {
            get
            {
                return CommonName + Folder.Key;
            }
        }

        public ReportMetadataBase ReportItem
        {
            get => GetGenericProperty(() => ReportItem);
            set => SetGenericProperty(() => ReportItem, value);
        }

        public Type ReportMetadataType
        {
            get => GetGenericProperty(() => ReportMetadataType);
            set => SetGenericProperty(() => ReportMetadataType, value);
        }

        public virtual bool IsGenerating
        {
            get => GetProperty(() => IsGenerating);
            set
            {
                SetProperty(() => IsGenerating, value);
                // ShowLoading is computed from IsGenerating, so its change has to be raised here
                // or the loading indicator would not update.
                RaisePropertyChanged(() => ShowLoading);
            }
        }

        public override bool ShowLoading
        {
            // Shows loading only while the document is loaded and a generation is in progress.
            get => IsLoaded && IsGenerating;
        }

        public virtual bool CanSchedule
        {
            // Scheduling needs report metadata and a folder that is an InstanceInfo; any other
            // folder type disables it.
            get => ReportItem is not null && Folder is InstanceInfo;
        }
        #endregion

        #region Interface Members

        public ReaderModesReportViewModel(GenericInfo item) : base(item) { }

        public static Task<ReaderModesReportViewModel> Create(FolderInfo folder, GenericInfo report, ReportMetadataBase reportItem,
            Type reportMetadatType)
        {
            // ViewModelSource.Create builds the DevExpress POCO proxy, which adds change
            // notification to the virtual properties; calling the constructor directly would lose
            // that.
            ReaderModesReportViewModel reportViewModel = ViewModelSource.Create(() => new ReaderModesReportViewModel(report));
            // Falls back to the generic new-report caption when the report has no name.
            reportViewModel.Caption = reportViewModel.CommonName ?? Resources.New_Report;
            reportViewModel.ReportItem = reportItem;
            reportViewModel.ReportMetadataType = reportMetadatType;
            reportViewModel.CaptionImage =
                DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");
            reportViewModel.Folder = folder;
            // All setup is synchronous, so an already-completed task is returned.
            return Task.FromResult(reportViewModel);
        }
        /// <summary>
        /// Nothing is loaded on open or written on save; the report data comes only from
        /// GenerateReport.
        /// </summary>
        protected override Task Initialize() => Task.CompletedTask;

        public override Task Saving() => Task.CompletedTask;
        #endregion

        #region Report Methods

        public async Task GenerateReport()
        {
            // Warn about Unsaved Changes
            if (ReportData.Any() && DXMessageBox.Show(Resources.You_are_about_to_generate_a_new_report_the_data_curently_displayed_may_be_changed, Resources.Warning, MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
            {
                // Cancelling the warning keeps the current rows untouched.
                return;
            }
            // Set before clearing so the loading indicator covers the whole regeneration.
            IsGenerating = true;
            ReportData.Clear();
            // Must run first: every later step reads the reader entries and link keys this call
            // stores.
            await LoadReaders();
            // With no readers the other lookups are skipped and the context is told that this
            // report has no data.
            if (Readers.Any())
            {
                await LoadControllers();
                await LoadTriggers();
                // Both mode lookups must finish before AddReportData, because the rows take their
                // Mode from the resolved procedures.
                await LoadDefaultModes();
                await LoadReaderModes();
                AddReportData();
            }
            else
            {
                GlobalContext.HasNoData(Item.CommonName);
            }
            
            // Reset after the steps, whose loaders catch their own errors.
            IsGenerating = false;
        }

        /// <summary>
        /// Works in two passes. The first adds rows: a reader with no modes but a default key gets
        /// one row for its default mode, flagged as default; a reader with modes gets one row per
        /// mode and its default is not added; a reader with neither gets no row. For example, modes
        /// [A,B] give two rows A and B with DefaultReaderMode false. The second pass fills the
        /// schedule, action and access columns of each row.
        /// </summary>
        private void AddReportData()
        {
            foreach (var readerModeEntry in Readers)
            {
                // If the default procedure was not resolved, Mode stays null here, and the row's
                // lookups below throw and are caught, leaving the row with empty columns.
                if (!readerModeEntry.ReaderModes.Any() && readerModeEntry.DefaultReaderModeKey != null)
                {
                    //Add just default
                    var itemVm = new ReaderModesReportItemViewModel()
                    {
                        Reader = readerModeEntry.Reader,
                        Mode = readerModeEntry.DefaultReaderMode,
                        DefaultReaderMode = true
                    };
                    ReportData.Add(itemVm);

                }
                foreach (var procedure in readerModeEntry.ReaderModes)
                {
                    var itemVm = new ReaderModesReportItemViewModel()
                    {
                        Reader = readerModeEntry.Reader,
                        Mode = procedure,
                        DefaultReaderMode = false
                    };
                    ReportData.Add(itemVm);
                }
            }

            foreach (var entry in ReportData)
            {
                try
                {
                    // SingleOrDefault throws when more than one trigger links this mode; the catch
                    // then leaves the row unfilled and the loop moves on.
                    var trigger = Triggers.SingleOrDefault(x => x.ObjectLinks.Any(y => y.Relation == "Procedure" && y.LinkedObjectKey == entry.Mode.Key));
                    
                    // Only a single deserialized action is accepted; it is cast to ChangeACRMode
                    // further down to read the reader mode.
                    var actionList = ReaderViewModel.DeserializeActionList(entry.Mode.Actions)
                        .Actions
                        .SingleOrDefault();
                    
                    if(trigger != null)
                    {
                        var eventTrigger = trigger.EventTrigger;
                        var schedule = trigger.ObjectLinks
                            .SingleOrDefault(x => x.Relation is "Schedule");
                        // Without an event trigger, a schedule link and an action, a linked row
                        // keeps empty schedule and action columns.
                        if (eventTrigger != null && schedule != null && actionList != null)
                        {
                            //AccessMethod
                            if (eventTrigger is { EventArg: 0, EventCode: 1, EventSource: 15 } && eventTrigger.EventTransactions.Contains(12) && eventTrigger.SourceType == "Schedule")
                            {
                                entry.Schedule = schedule.CommonName;
                            }
                            //No Access Method
                            if (eventTrigger is { EventArg: 0, EventCode: 2, EventSource: 15 } && eventTrigger.EventTransactions.Contains(12) && eventTrigger.SourceType == "Schedule")
                            {
                                entry.Schedule = schedule.CommonName;
                                entry.Action = Resources.No_Action;
                                // The action's numeric Mode is turned into a
                                // ReaderModeAccessMethod and shown by its display name; an action
                                // of another type fails the cast and ends up in the catch.
                                entry.AccessMethod = ((ReaderModeAccessMethod)Enum.ToObject(typeof(ReaderModeAccessMethod),(((ChangeACRMode)actionList).Mode))).GetDisplayName();
                                // Readers with no online access method show an empty string
                                // instead of null.
                                entry.OnlineAccessMethod = GlobalContext.GetOnlineAccessMethod(entry.Reader) ?? string.Empty;
                            }
                            //First Person in
                            if (eventTrigger is { EventArg: 0, EventCode: 13, EventSource: 9 } && eventTrigger.EventTransactions.Contains(6) && eventTrigger.EventTransactions.Contains(22) && eventTrigger.EventTransactions.Contains(38) && eventTrigger.SourceType == "Reader")
                            {
                                entry.Schedule = schedule.CommonName;
                                entry.Action = Resources.First_Person_In;
                                entry.AccessMethod = ((ReaderModeAccessMethod)Enum.ToObject(typeof(ReaderModeAccessMethod),(((ChangeACRMode)actionList).Mode))).GetDisplayName();
                                entry.OnlineAccessMethod = GlobalContext.GetOnlineAccessMethod(entry.Reader) ?? string.Empty;

                            }
                            //Inactive Trigger Online Double Tap
                            if (eventTrigger is { EventArg: 0, EventCode: 31, EventSource: 9 } && eventTrigger.EventTransactions.Contains(6) && eventTrigger.SourceType == "Reader")
                            {
                                entry.Schedule = schedule.CommonName;
                                // One or no "InactiveTrigger" links give the online double-tap
                                // label; two or more, e.g. 2, give the double-tap-with-rest label.
                                entry.Action = trigger.ObjectLinks.Count(x => x.Relation == "InactiveTrigger") <= 1 ? Resources.Double_Tap_Unlock_Online : Resources.Double_Tap_With_Rest;
                                entry.AccessMethod = ((ReaderModeAccessMethod)Enum.ToObject(typeof(ReaderModeAccessMethod),(((ChangeACRMode)actionList).Mode))).GetDisplayName();
                                entry.OnlineAccessMethod = GlobalContext.GetOnlineAccessMethod(entry.Reader) ?? string.Empty;
                            }
                        }
                    }
                    else
                    {
                        // A mode that no trigger links gets the default action and no schedule; if
                        // no action was deserialized, reading Mode throws and the row keeps only
                        // this action text.
                        entry.Action = Resources.Default_Action;
                        entry.AccessMethod = ((ReaderModeAccessMethod)Enum.ToObject(typeof(ReaderModeAccessMethod),(((ChangeACRMode)actionList).Mode))).GetDisplayName();
                        entry.OnlineAccessMethod = GlobalContext.GetOnlineAccessMethod(entry.Reader) ?? string.Empty;
                    }

                }
                catch (Exception e)
                {
                    // A failure affects only the current row, which keeps whatever fields were
                    // already set.
                    Console.WriteLine(e);
                }
            }
        }
        
        /// <summary>
        /// Turns each reader into a ReaderModeDataItem that holds its links as keys; the procedures
        /// are resolved later.
        /// </summary>
        private async Task LoadReaders()
        {
            try
            {
                var readers = await GlobalContext.Client.GetDorveviaReadersAsync(Folder);
                Readers = new ObservableCollection<ReaderModeDataItem>(readers.Select(x =>
                {
                    var entry = new ReaderModeDataItem();
                    entry.Reader = x;
                    // SingleOrDefault throws when a reader has two default-mode links; the catch
                    // then shows an error and Readers keeps its previous contents.
                    entry.DefaultReaderModeKey = x.ObjectLinks.SingleOrDefault(y => y.Relation == "DefaultReaderMode")?.LinkedObjectKey;
                    entry.ReaderModeKeys = x.ObjectLinks
                        .Where(y => y.Relation == "ReaderMode")
                        .Select(z => z.LinkedObjectKey)
                        .ToArray();
                    // Starts empty so AddReportData can enumerate it even for readers that
                    // LoadReaderModes skips.
                    entry.ReaderModes = Array.Empty<HgProcedureInfo>();
                    return entry;
                })); 
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(ReaderModesReportViewModel), nameof(LoadReaders)),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        private async Task LoadControllers()
        {
            try
            {
                // Collects every "Controller" link key across all readers into one batched
                // request; a key shared by readers appears once per reader.
                var ids = Readers.SelectMany(x => x.Reader.ObjectLinks.Where(y => y.Relation == "Controller"))
                    .Select(z => z.LinkedObjectKey).ToArray();
                var controllers = await GlobalContext.Client.GetByIdsAsync(ids);
                // Only controller objects are kept from the mixed result.
                Controllers = new List<DorveviaControllerInfo>(controllers.OfType<DorveviaControllerInfo>());
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(ReaderModesReportViewModel), nameof(LoadControllers)),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        private async Task LoadTriggers()
        {
            try
            {
                var items = await GlobalContext.Client.SearchAsync(Folder, "{ _t: 'HgTrigger' }", 0, 1000, false, false, null, null);
                // Only trigger results are kept; other types returned by the search are dropped.
                Triggers = new List<HgTriggerInfo>(items.OfType<HgTriggerInfo>());
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(ReaderModesReportViewModel), nameof(LoadTriggers)),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        private async Task LoadDefaultModes()
        {
            try
            {
                // Only readers that have a default key are queried, in one batched call.
                var readers = Readers.Where(x => x.DefaultReaderModeKey != null).ToArray();
                if (readers.Any() is false)
                {
                    return;
                }
                var items = await GlobalContext.Client.GetByIdsAsync(readers.Select(x => x.DefaultReaderModeKey).ToArray());
                var procedureDictionary = items
                    .OfType<HgProcedureInfo>()
                    .ToDictionary(y => y.Key, z => z);
                foreach (var readerModeEntry in readers)
                {
                    // A key the server did not return leaves DefaultReaderMode null for that
                    // reader.
                    if (!procedureDictionary.ContainsKey(readerModeEntry.DefaultReaderModeKey))
                    {
                        continue;
                    }
                    readerModeEntry.DefaultReaderMode = procedureDictionary[readerModeEntry.DefaultReaderModeKey];
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(ReaderModesReportViewModel), nameof(LoadDefaultModes)),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Resolves every reader's mode keys in one batched call, then rebuilds each reader's list
        /// in its own key order and drops keys that were not returned; keys [A,B,C] with only A and
        /// C found give [A,C].
        /// </summary>
        private async Task LoadReaderModes()
        {
            try
            {
                var readers = Readers
                    .Where(x => x.ReaderModeKeys.Any())
                    .ToArray();
                if (readers.Any() is false)
                {
                    return;
                }
                var items = await GlobalContext.Client.GetByIdsAsync(readers.SelectMany(x => x.ReaderModeKeys).ToArray());
                var otherModes = items
                    .OfType<HgProcedureInfo>()
                    .ToDictionary(y => y.Key, z => z);
                foreach (var readerModeEntry in readers)
                {
                    var otherKeys = new List<HgProcedureInfo>();
                    foreach (var otherMode in readerModeEntry.ReaderModeKeys
                                 .Where(x => otherModes.ContainsKey(x)))
                    {
                        otherKeys.Add(otherModes[otherMode]);
                    }
                    
                    readerModeEntry.ReaderModes = otherKeys.ToArray();
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(ReaderModesReportViewModel), nameof(LoadReaderModes)),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
        #endregion
        
        // Update the Dirty flag for most property changes
        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to generated data and transient generation state stop here, so regenerating
            // the report does not reach the base handler; other properties such as ReportItem
            // still pass through.
            if (e.PropertyName != nameof(Readers) &&
                e.PropertyName != nameof(ReportData) &&
                e.PropertyName != nameof(Triggers) &&
                e.PropertyName != nameof(Controllers) && 
                e.PropertyName != nameof(ReportFilterViewModel) && 
                e.PropertyName != nameof(IsGenerating))
            {
                base.OnPropertyChanged(sender, e);
            }
        }

        #region Support Classes

        /// <summary>
        /// Generic report row base that carries an item of type T.
        /// </summary>
        public class ReportItemViewModel<T> : ViewModelBase
        {
            public T ReportBaseItem { get; set; }
        }
        /// <summary>
        /// One report row, for a single reader and one of its modes, with the text columns that
        /// AddReportData fills.
        /// </summary>
        public class ReaderModesReportItemViewModel : ReportItemViewModel<DorveviaReaderInfo>
        {
            public DorveviaReaderInfo Reader { get; set; }
            public HgProcedureInfo Mode { get; set; }
            public bool DefaultReaderMode { get; set; }
            public string AccessMethod { get; set; }
            public string OnlineAccessMethod { get; set; }
            public string Action { get; set; }
            public string Schedule { get; set; }
            public HgEventTriggerItem Trigger { get; set; }

        }
        
        /// <summary>
        /// Per-reader working record: LoadReaders sets the keys, and LoadDefaultModes and
        /// LoadReaderModes fill in the resolved procedures.
        /// </summary>
        public class ReaderModeDataItem
        {
            public DorveviaReaderInfo Reader { get; set; }
            public DorveviaReaderInfo Controller { get; set; }
            public string DefaultReaderModeKey { get; set; }
            public string[] ReaderModeKeys { get; set; }
            public HgProcedureInfo DefaultReaderMode { get; set; }
            public HgProcedureInfo[] ReaderModes { get; set; }
        }
        
        #endregion

    }
}
