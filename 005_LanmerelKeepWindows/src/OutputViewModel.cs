/*
 * Runs the editor for one output: it loads the output's data, lets the user change its address,
 * schedule, and camera and view links, and saves the changes to the server. Two factories build
 * the view model, one for outputs on a downstream and one for outputs on a reader. Initialize
 * first reads the hardware limits and then runs every list load at once. It resolves the
 * controller, and only after that loads the schedule-driven procedures and triggers. Saving writes
 * the item, rebuilds or removes that procedure and trigger pair, applies tracked camera and view
 * link changes, and broadcasts RefreshRequired messages. The messenger handler registered in the
 * constructor reacts to those messages by reloading lists.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.Xpf;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.Dorvevia.Actions;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The view model reports validation through INotifyDataErrorInfo, but errors only appear once
    /// IsSubmitting is set. UsedAddresses, AssignedOutputActions and AssignedOutputTriggers are
    /// shared between the loaders, Saving and validation.
    /// </summary>
    public class OutputViewModel : DocumentViewModel<DorveviaOutputInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Switches GetErrors from silent to active; Saving sets it to true before checking
        /// HasErrors.
        /// </summary>
        private bool isSubmitting;

        #region Public Properties

        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get => isSubmitting;
            // Besides itself, the setter raises change notifications for the three validated
            // properties. This makes bound editors query GetErrors again as soon as submission
            // starts.
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => SioIndex);
                RaisePropertyChanged(() => ActivationTime);
            }
        }

        /// <summary>
        /// Stored on Item. LoadUsedAddresses may set it to -1 when no address is free, and
        /// GetErrors rejects any value found in UsedAddresses.
        /// </summary>
        public int SioIndex 
        { 
            get => GetItemProperty(() => SioIndex); 
            set => SetItemProperty(() => SioIndex, value); 
        }

        /// <summary>
        /// The downstream factory sets it to 6 for new items. GetErrors rejects negative values
        /// during submission.
        /// </summary>
        public int ActivationTime
        {
            get => GetItemProperty(() => ActivationTime);
            set => SetItemProperty(() => ActivationTime, value);
        }
        
        public DorveviaOutputModes Mode
        {
            get => GetItemProperty(() => Mode);
            set => SetItemProperty(() => Mode, value);
        }
        
        /// <summary>
        /// Set by both factories. It feeds the hardware mapping, the peripheral list, the
        /// controller lookup, and the key of every "LoadUsedAddresses" message.
        /// </summary>
        public DorveviaDownstreamInfo Downstream { get; set; }
        
        /// <summary>
        /// When non-null, the output belongs to a reader. Saving then adds it through the reader,
        /// no address is auto-picked, no refresh messages are sent, and delete messages never close
        /// the editor.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public DorveviaReaderInfo Reader { get; set; }

        /// <summary>
        /// Only the reader factory sets it, and Saving passes it to AddPeripheralToReaderAsync.
        /// </summary>
        private ReaderPeripheralTypes Type { get; set; }

        /// <summary>
        /// Read from the hardware mapping in Initialize. The candidate addresses are 0 through
        /// MaxOutputs - 1, so a value of 0 leaves AvailableAddresses empty.
        /// </summary>
        private int MaxOutputs { get; set; }

        /// <summary>
        /// Initialize swaps a null mapping list for an empty array. LoadUsedAddresses prefers these
        /// PeripheralAddress values when it picks a default SioIndex.
        /// </summary>
        private HardwareMappingItemModel[] OutputMappings { get; set; }

        /// <summary>
        /// Key of a schedule from Schedules. Saving compares it with the EventSource links of
        /// AssignedOutputTriggers, and an empty value makes Saving delete any existing procedures
        /// and triggers.
        /// </summary>
        public virtual string AssignedScheduleKey
        {
            get => GetProperty(() => AssignedScheduleKey);
            set => SetProperty(() => AssignedScheduleKey, value);
        }

        /// <summary>
        /// Resolved in Initialize from the downstream's "Controller" link. AddAction creates
        /// procedures and triggers on it, so assigned actions are loaded only when it is set.
        /// </summary>
        public ControllerInfo Controller { get; set; }

        #endregion
        
        #region Hardware Motherboards - Dorvevia Wiegand Outputs
        
        /// <summary>
        /// Holds the SioIndex values of the other outputs on the same downstream. LoadUsedAddresses
        /// replaces it as a whole, and GetErrors checks SioIndex against it.
        /// </summary>
        private ObservableCollection<int> UsedAddresses { get; set; } = new ObservableCollection<int>();
        /// <summary>
        /// Each entry pairs an address with its label. For example, address 0 becomes "0 (RLY 1)".
        /// </summary>
        public virtual ObservableCollection<TwoWayBindableTuple<int, string>> AvailableAddresses { get; set; } = new ObservableCollection<TwoWayBindableTuple<int, string>>();

        /// <summary>
        /// Saving invokes both commands when they are set, before it walks ChangeTrackers; when
        /// unset they are skipped.
        /// </summary>
        public virtual DelegateCommand RefreshCameraAssociationsCommand { get; set; }
        public virtual DelegateCommand RefreshViewAssociationsCommand { get; set; }

        #endregion
        
        #region Hardware Motherboards - Dorvevia Outputs

        #region Camera Video Management
        
        /// <summary>
        /// Cameras and Views list every candidate in the folder. AssignedCameras and AssignedViews
        /// hold the current links, and Initialize hooks change handlers onto these two.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> Cameras { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AssociationViewModel> AssignedCameras { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AssociationViewModel> Views { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AssociationViewModel> AssignedViews { get; set; } = new ObservableCollection<AssociationViewModel>();

        /// <summary>
        /// Recomputed on every read from the licensed camera count of the current folder; any count
        /// above zero enables it.
        /// </summary>
        public virtual bool EnableVideoManagement => GlobalContext.GetLicenseCameraCount(GlobalContext.CurrentFolder) > 0;

        #endregion
        
        #region Scheduling

        /// <summary>
        /// Each schedule is wrapped in a BaseViewModel so Key lookups work. AddScheduleAction and
        /// LoadAssignedActions both search this list.
        /// </summary>
        public virtual ObservableCollection<BaseViewModel<ScheduleInfo>> Schedules { get; set; } = new ObservableCollection<BaseViewModel<ScheduleInfo>>();

        /// <summary>
        /// The IsAlways schedule, which LoadSchedules creates on the server if none exists.
        /// AddAction links it as "Schedule" on every trigger it creates.
        /// </summary>
        public ScheduleInfo AlwaysSchedule { get; set; }

        /// <summary>
        /// Set by LoadHgEventTriggers, and used as the EventTrigger of the trigger that runs
        /// DeactivateOutput.
        /// </summary>
        public HgEventTriggerItem InactiveScheduleEvent { get; set; }

        /// <summary>
        /// Set by LoadHgEventTriggers, and used as the EventTrigger of the trigger that runs
        /// ActivateOutput.
        /// </summary>
        public HgEventTriggerItem ActiveScheduleEvent { get; set; }

        public Lanmerel.Keep.Dorvevia.Actions.Action ActiveAction { get; set; }

        public Lanmerel.Keep.Dorvevia.Actions.Action InactiveAction { get; set; }

        /// <summary>
        /// LoadAssignedActions fills it, AddAction appends to it, and DeleteAction empties it.
        /// Saving treats an empty list as meaning no schedule automation exists yet.
        /// </summary>
        public List<HgProcedureInfo> AssignedOutputActions { get; set; } = new List<HgProcedureInfo>();

        /// <summary>
        /// Kept in step with AssignedOutputActions. Saving inspects these triggers' EventSource
        /// links to see whether they already follow AssignedScheduleKey.
        /// </summary>
        public List<HgTriggerInfo> AssignedOutputTriggers { get; set; } = new List<HgTriggerInfo>();
        #endregion

        #endregion
        
        #region Misc

        /// <summary>
        /// Shows the loading state while the document is active but Initialize has not yet
        /// finished.
        /// </summary>
        public override bool ShowLoading => 
            IsActive && 
            !IsInitialized;       
        
        #endregion

        #region Constructors

        /// <summary>
        /// Protected because instances come from ViewModelSource.Create in the factories, which
        /// builds a derived type that adds change notification to the virtual properties.
        /// </summary>
        protected OutputViewModel(DorveviaOutputInfo item) : base(item)
        {
            // The handler is async and runs for every RefreshRequired message on the default
            // messenger, including the ones this class sends from Saving and Delete.
            MessengerExtensions.Register<RefreshRequired>(Messenger.Default, this, async x =>
            {
                // Does nothing until a factory has assigned Downstream.
                if (this.Downstream == null)
                {
                    return;
                }

                // Only downstream-owned outputs close here. A "Delete" message for the downstream
                // itself, or for any object it links to, closes the editor without saving.
                if (this.Reader == null && (
                        this.Downstream.ObjectLinks.Any(y => y.LinkedObjectKey == x.ItemKey) || 
                        x.ItemKey == this.Downstream.Key) && 
                     x.Action == "Delete")
                {
                    this.CloseWithoutSaving();
                }

                // Reloads that are scoped to a folder only react to messages for this editor's
                // folder, and they pick the list by the message's ForType.
                if (x.FolderKey == this.Folder.Key)
                {
                    if (x.ForType == typeof(CameraInfo))
                    {
                        await LoadCameras();
                    }

                    if (x.ForType == typeof(ScheduleInfo))
                    {
                        await LoadSchedules();
                        
                        // Assigned actions need both a controller and a saved item key. A new,
                        // unsaved output therefore only gets its schedule list refreshed.
                        if (Controller != null && !string.IsNullOrEmpty(Item.Key))
                        {
                            await LoadAssignedActions();
                        }
                    }
                    
                    // Views are GenericInfo objects, so the message must also carry
                    // GenericTypeName "View".
                    if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "View")
                    {
                        await LoadViews();
                    }
                }
                
                // This check is keyed by downstream, not by folder. Saving and Delete send this
                // message, so every open output editor on the same downstream recomputes its free
                // addresses, this one included.
                if (x.ItemKey == Downstream.Key && x.Action == "LoadUsedAddresses")
                {
                    await this.LoadUsedAddresses();
                }

                return;
            });
        }

        #endregion

        #region Methods Create (ViewModel Factory)

        /// <summary>
        /// Factory for outputs that hang directly off a downstream. A new item, which has a null
        /// Key, starts with ActivationTime 6 and the caption falls back to the New_Output resource.
        /// </summary>
        public static Task<OutputViewModel> Create(FolderInfo folder, DorveviaDownstreamInfo downstream, DorveviaOutputInfo output)
        {
            var viewModel = ViewModelSource.Create(() => new OutputViewModel(output));

            if (viewModel.Item.Key == null)
            {
                viewModel.Item.ActivationTime = 6;
            }

            viewModel.Folder = folder;
            viewModel.Caption = viewModel.CommonName ?? Resources.New_Output;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Support/Suggestion_16x16.png");
            viewModel.Downstream = downstream;

            // Cleared last, so the editor opens as unchanged whatever the assignments above did.
            viewModel.IsDirty = false;           
            
            // All the work is synchronous; the result is only wrapped in a completed task.
            return Task.FromResult(viewModel);
        }
        
        /// <summary>
        /// Factory for outputs on a reader. It sets no ActivationTime default, and it uses the
        /// caller's sioIndex only for new items.
        /// </summary>
        public static Task<OutputViewModel> Create(FolderInfo folder, DorveviaReaderInfo reader, ReaderPeripheralTypes type, DorveviaOutputInfo output, DorveviaDownstreamInfo downstream, int? sioIndex = null)
        {
            var viewModel = ViewModelSource.Create(() => new OutputViewModel(output));
            
            viewModel.Folder = folder;
            viewModel.Caption = viewModel.CommonName ?? Resources.New_Output;
            viewModel.CaptionImage = DXImageHelper.GetImageSource("/Images/Support/Suggestion_16x16.png");
            viewModel.Downstream = downstream;
            viewModel.Reader = reader;
            viewModel.Type = type;
            
            // For example, a new item with sioIndex 3 starts at SioIndex 3. An existing item keeps
            // its stored value, and passing null leaves a new item's value untouched.
            if (viewModel.Item.Key == null && sioIndex != null)
            {
                viewModel.SioIndex = sioIndex.Value;   
            }

            viewModel.IsDirty = false;           
            
            return Task.FromResult(viewModel);
        }

        #endregion
        
        #region Methods Initialize

        protected override async Task Initialize()
        {
            try
            {
                // The mapping is read before the parallel loads because LoadUsedAddresses uses
                // MaxOutputs and OutputMappings.
                var hwMapping = GlobalContext.GetHardwareMappingForDownstream(Downstream);
                MaxOutputs = hwMapping.MaxOutputs;
                OutputMappings = hwMapping.OutputMappings ?? Array.Empty<HardwareMappingItemModel>();
                // All eight loads run at once. Each one rethrows while IsInitialized is false, so
                // any failure reaches the catch below.
                await Task.WhenAll(
                    LoadItem(),
                    LoadUsedAddresses(),
                    LoadAssignedCameras(),
                    LoadCameras(),
                    LoadAssignedViews(),
                    LoadViews(),
                    LoadSchedules(),
                    LoadHgEventTriggers());

                if (Downstream != null)
                {
                    // SingleOrDefault gives null when no controller is linked and throws when more
                    // than one is, which ends in the catch below.
                    var controller = await GlobalContext.Client.GetConnectedObjectsAsync(Downstream, "Controller");
                    Controller = controller.OfType<ControllerInfo>().SingleOrDefault();
                }
                
                // This runs after the parallel loads because LoadAssignedActions matches trigger
                // links against the finished Schedules list.
                if (Controller != null && !string.IsNullOrEmpty(Item.Key))
                {
                    await LoadAssignedActions();
                }

                // The handlers are attached only after the loads, because LoadAssignedCameras and
                // LoadAssignedViews replace these collections. A handler attached earlier would
                // sit on a discarded instance.
                this.AddCollectionChangedEventHandler(AssignedCameras);
                this.AddCollectionChangedEventHandler(AssignedViews);
            }
            catch (Exception ex)
            {
                // Any failure during initialization shows the handled message and closes the
                // document.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "OutputViewModel", "Initialize"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                Close();
            }
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to these five reloaded or computed properties skip the base handler; every
            // other property passes through.
            if (e.PropertyName != nameof(UsedAddresses) && 
                e.PropertyName != nameof(AvailableAddresses) &&
                e.PropertyName != nameof(Cameras) &&
                e.PropertyName != nameof(Views) &&
                e.PropertyName != nameof(EnableVideoManagement))
            {
                base.OnPropertyChanged(sender, e);
            }
            
            if (e.PropertyName == nameof(CommonName))
            {
                // Keeps the tab caption in step with the name, falling back to New_Output when the
                // name is blank or whitespace.
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Output;
            }
        }
        
        #region Hardware Motherboards - Dorvevia Wiegand Outputs

        private async Task LoadUsedAddresses()
        {
            try
            {
                // The output's own key is filtered out so its current address does not count as
                // used. A new item has a null key, so nothing is filtered for it.
                var peripherals = await GlobalContext.Client.GetPeripheralsForDownstreamAsync(Downstream);
                UsedAddresses = new ObservableCollection<int>(peripherals.OfType<DorveviaOutputInfo>()
                    .Where(x => x.Key != Item.Key)
                    .Select(x => x.SioIndex));
                        
                // For example, with MaxOutputs 4 and other outputs at 0 and 2, the list holds 1
                // labelled "1 (RLY 2)" and 3 labelled "3 (RLY 4)".
                AvailableAddresses = new ObservableCollection<TwoWayBindableTuple<int, string>>(Enumerable.Range(0, MaxOutputs)
                    .Except(UsedAddresses)
                    .Select(x => new TwoWayBindableTuple<int, string> { Item = x, Label = $"{x} (RLY {x+1})" }));

                // The address is auto-picked only for new outputs on a downstream. It always
                // happens on the first load, and later only when SioIndex is -1 or no longer free.
                if (Reader == null && Item.Key == null)
                {
                    if (!IsInitialized || SioIndex == -1 || !AvailableAddresses.Any(x => x.Item == SioIndex))
                    {
                        // The first unused mapped PeripheralAddress wins, then the first available
                        // address, then -1. For example, with mapped addresses [2, 5] and 2 in
                        // use, the pick is 5.
                        SioIndex = OutputMappings.Select(x => x.PeripheralAddress).Except(UsedAddresses).Any()
                            ? OutputMappings.Select(x => x.PeripheralAddress).Except(UsedAddresses).First()
                            : AvailableAddresses.Select(x => x.Item).Any() 
                                ? AvailableAddresses.Select(x => x.Item).First() 
                                : -1;
                    }
                }
            }
            catch (Exception ex)
            {
                // During initialization the exception goes up to Initialize, which closes the
                // editor. Afterwards it is only handled here, and the current lists stay as they
                // were.
                if (!IsInitialized)
                {
                    throw;
                }
                
                GlobalContext.HandleException(ex, "OutputViewModel", "LoadUsedAddresses");
            }
        }
        
        #endregion
        
        #region Hardware Motherboards - Dorvevia Outputs

        #region Camera Video Management
        
        public async Task LoadAssignedCameras()
        {
            try
            {
                // Only saved items can have links. A new item keeps the empty collection, and
                // links found are ordered by CommonName.
                if (Item.Key != null)
                {
                    var cameras = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Camera");
                    this.AssignedCameras = new ObservableCollection<AssociationViewModel>(cameras.OfType<CameraInfo>().OrderBy(x => x.CommonName)
                        .Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw;
                }
                
                GlobalContext.HandleException(ex, "OutputViewModel", "LoadAssignedCameras");
            }
        }

        public async Task LoadCameras()
        {
            try
            {
                // Without read permission, Cameras is left as it was. Cameras are listed in the
                // order the server returns.
                if (GlobalContext.HasReadPermission("Camera"))
                {
                    IEnumerable<CameraInfo> cameras = await GlobalContext.Client.GetCamerasAsync(Folder); 
                    Cameras = new ObservableCollection<AssociationViewModel>(cameras.Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw;
                }
                
                GlobalContext.HandleException(ex, "OutputViewModel", "LoadCameras");
            }
        }

        public async Task LoadAssignedViews()
        {
            try
            {
                // The same rules as LoadAssignedCameras, applied to "View" links on GenericInfo
                // objects.
                if (Item.Key != null)
                {
                    var views = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "View");
                    this.AssignedViews = new ObservableCollection<AssociationViewModel>(views.OfType<GenericInfo>().OrderBy(x => x.CommonName)
                        .Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw;
                }
                
                GlobalContext.HandleException(ex, "OutputViewModel", "LoadAssignedViews");
            }
        }

        public async Task LoadSchedules()
        {
            try
            {
                // Without read permission, neither Schedules nor AlwaysSchedule is touched.
                if (GlobalContext.HasReadPermission("Schedule"))
                {
                    var schedules = await GlobalContext.Client.GetSchedulesAsync(Folder);
                    Schedules = new ObservableCollection<BaseViewModel<ScheduleInfo>>(schedules.Select(x => new BaseViewModel<ScheduleInfo>(x)));

                    // Loading can write to the server: if no IsAlways schedule exists, a read-only
                    // one named after the Always resource is created and used.
                    var alwaysSchedule = (await GlobalContext.Client.GetSchedulesAsync(Folder)).FirstOrDefault(x => x.IsAlways);
                    alwaysSchedule ??= await GlobalContext.Client.AddScheduleAsync(Folder, new ScheduleInfo
                    {
                        CommonName = Resources.Always,
                        IsAlways = true,
                        IsReadOnly = true
                    });
                    
                    AlwaysSchedule = alwaysSchedule;
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw;
                }
                
                GlobalContext.HandleException(ex, "OutputViewModel", "LoadSchedules");
            }
        }

        public async Task LoadHgEventTriggers()
        {
            try
            {
                var allTriggers = new ObservableCollection<HgEventTriggerItem>(await GlobalContext.Client.GetHgEventTriggersAsync());
                // SingleOrDefault gives null when no trigger matches and throws when several do.
                // The two filters differ only in EventCode.
                InactiveScheduleEvent = allTriggers.SingleOrDefault(x =>
                    x.EventArg == 0 &&
                    x.EventCode == 1 &&
                    x.EventSource == 15 && 
                    x.EventTransactions.Contains(12) &&
                    x.SourceType == "Schedule");
                ActiveScheduleEvent = allTriggers.SingleOrDefault(x =>
                    x.EventArg == 0 &&
                    x.EventCode == 2 &&
                    x.EventSource == 15 &&
                    x.EventTransactions.Contains(12) &&
                    x.SourceType == "Schedule");
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw;
                }
                
                GlobalContext.HandleException(ex, "OutputViewModel", "LoadHgEventTriggers");
            }
        }

        public async Task LoadAssignedActions()
        {
            try
            {
                // This walks the chain that AddScheduleAction builds: the output's "GenericAction"
                // procedure, the trigger that references it through "Procedure", that trigger's
                // "InactiveTrigger", and that trigger's "Procedure".
                var actions = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "GenericAction");
                var activeProcedure = actions.OfType<HgProcedureInfo>().SingleOrDefault();
                // Without an active procedure both lists keep their previous contents. A missing
                // link further down the chain just leaves nulls, which are dropped.
                if (activeProcedure != null)
                {
                    var activeTrigger = (await GlobalContext.Client.GetReferencingObjectsAsync<HgTriggerInfo>(activeProcedure, "Procedure")).FirstOrDefault();
                    var inactiveTrigger = activeTrigger != null ? (await GlobalContext.Client.GetConnectedObjectsAsync(activeTrigger, "InactiveTrigger")).OfType<HgTriggerInfo>().FirstOrDefault() : null;
                    var inactiveProcedure = inactiveTrigger != null ? (await GlobalContext.Client.GetConnectedObjectsAsync(inactiveTrigger, "Procedure")).OfType<HgProcedureInfo>().FirstOrDefault() : null;
                    AssignedOutputActions = new List<HgProcedureInfo>(new[] {activeProcedure, inactiveProcedure}.Where(x => x != null));
                    AssignedOutputTriggers = new List<HgTriggerInfo>(new[] {activeTrigger, inactiveTrigger}.Where(x => x != null));
                        
                    // Only an empty key is filled, so a schedule the user picked but has not saved
                    // survives reloads. Only EventSource links that point at a known schedule
                    // count.
                    if (string.IsNullOrEmpty(AssignedScheduleKey) && activeTrigger != null)
                    {
                        AssignedScheduleKey = activeTrigger.ObjectLinks
                            .SingleOrDefault(x => x.Relation == "EventSource" && Schedules.Any(y => y.Key == x.LinkedObjectKey))?.LinkedObjectKey;
                    }
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw;
                }
                
                GlobalContext.HandleException(ex, "OutputViewModel", "LoadAssignedActions");
            }
        }
        
        public async Task LoadViews()
        {
            try
            {
                // Only generics of type "View" are listed, and they need read permission on
                // "Generic".
                if (GlobalContext.HasReadPermission("Generic"))
                {
                    IEnumerable<GenericInfo> views = await GlobalContext.Client.GetGenericsAsync(Folder, "View"); 
                    Views = new ObservableCollection<AssociationViewModel>(views.Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw;
                }
                
                GlobalContext.HandleException(ex, "OutputViewModel", "LoadViews");
            }
        }
        #endregion
        
        #region Output Operations
        [Display(AutoGenerateField = false)]
        public async Task Deactivate()
        {
            try
            {
                // The controller is looked up from the item's own links, not taken from the cached
                // Controller. Without a linked controller no command is sent.
                var controller = (await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Controller"))
                    .OfType<ControllerInfo>().SingleOrDefault();

                if (controller != null)
                {
                    // Publishes a "Deactivate" command event for this output, linked to both the
                    // controller and the output. Activate and Pulse send the same shape.
                    await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands",
                        new MonikerItem {Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-output"},
                        DateTime.UtcNow,
                        new
                        {
                            DownstreamCommonName = Item.ControllerCommonName,
                            DownstreamKey = Item.ControllerKey,
                            PeripheralCommonName = Item.CommonName,
                            PeripheralKey = Item.Key,
                            Command = "Deactivate"
                        }, controller.AsObjectLink("Controller"), Item.AsObjectLink("Output"));
                }
            }
            catch (Exception ex)
            {
                // Failures are only shown to the user; nothing is retried.
                DXMessageBox.Show(GlobalContext.HandleException(ex, "OutputViewModel", "Deactivate"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        [Display(AutoGenerateField = false)]
        public async Task Activate()
        {
            try
            {
                // The same lookup and command as Deactivate, but with Command "Activate".
                var controller = (await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Controller"))
                    .OfType<ControllerInfo>().SingleOrDefault();

                if (controller != null)
                {
                    await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands",
                        new MonikerItem {Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-output"},
                        DateTime.UtcNow,
                        new
                        {
                            DownstreamCommonName = Item.ControllerCommonName,
                            DownstreamKey = Item.ControllerKey,
                            PeripheralCommonName = Item.CommonName,
                            PeripheralKey = Item.Key,
                            Command = "Activate"
                        }, controller.AsObjectLink("Controller"), Item.AsObjectLink("Output"));
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "OutputViewModel", "Activate"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        [Display(AutoGenerateField = false)]
        public async Task Pulse()
        {
            try
            {
                var controller = (await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Controller"))
                    .OfType<ControllerInfo>().SingleOrDefault();

                if (controller != null)
                {
                    // The payload matches Activate apart from Command "Pulse" and an extra
                    // PulseCount of 0.
                    await GlobalContext.Client.PublishEventAsync(Folder, "DorveviaCommands",
                        new MonikerItem {Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-output"},
                        DateTime.UtcNow,
                        new
                        {
                            DownstreamCommonName = Item.ControllerCommonName,
                            DownstreamKey = Item.ControllerKey,
                            PeripheralCommonName = Item.CommonName,
                            PeripheralKey = Item.Key,
                            Command = "Pulse",
                            PulseCount = 0
                        }, controller.AsObjectLink("Controller"), Item.AsObjectLink("Output"));
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "OutputViewModel", "Pulse"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        [Display(AutoGenerateField = false)]
        public void RepeatedPulse()
        {
            // Only opens the dialog for this folder and item; the dialog itself sends the
            // commands.
            RepeatedPulseViewModel.ShowDialog(Folder, Item);
        }
        #endregion
        #region Overrides

        /// <summary>
        /// Save the item
        /// </summary>
        [Display(AutoGenerateField = false)]
        public override async Task Saving()
        {
            try
            {
                // Validation reports nothing until this flag is set. If any field fails, the whole
                // save is skipped.
                IsSubmitting = true;
                if (!HasErrors)
                {
                    // An empty Href marks an item that was never saved. The server's copy replaces
                    // Item so that its Key exists for the links made below; saved items are only
                    // updated when dirty.
                    if (string.IsNullOrEmpty(Href))
                    {
                        if (this.Reader != null)
                        {
                            var peripheral = await GlobalContext.Client.AddPeripheralToReaderAsync(this.Reader, this.Type, Item);
                            Item = (DorveviaOutputInfo)peripheral;
                        }
                        else
                        {
                            Item = await GlobalContext.Client.AddPeripheralToDownStreamAsync(this.Downstream, Item);
                        }
                    }
                    else if (IsDirty)
                    {
                        await GlobalContext.Client.UpdatePeripheralAsync(Item);
                    }
                    
                    // If nothing is assigned yet, a schedule pair is built. If the existing
                    // triggers point at another schedule, they are deleted and rebuilt. For
                    // example, triggers linked to schedule A while B is selected get rebuilt for
                    // B, and with A still selected nothing changes.
                    if (!string.IsNullOrEmpty(AssignedScheduleKey))
                    {
                        if (!AssignedOutputTriggers.Any() && !AssignedOutputActions.Any())
                        {
                            await AddScheduleAction();
                        }
                        else if (!AssignedOutputTriggers.SelectMany(x => x.ObjectLinks)
                            .Where(y => y.Relation == "EventSource" && y.LinkedObjectKey == AssignedScheduleKey).Any())
                        {
                            await DeleteAction();
                            await AddScheduleAction();
                        }
                    }
                    else if (AssignedOutputTriggers.Any() || AssignedOutputActions.Any())
                    {
                        await DeleteAction();
                    }
                    
                    RefreshCameraAssociationsCommand?.Execute(null);
                    RefreshViewAssociationsCommand?.Execute(null);
                    // The loop works on a snapshot because it removes trackers from the live list
                    // while iterating.
                    foreach (var pair in ChangeTrackers.ToList())
                    {
                        var association = pair.KeepObject as AssociationViewModel;
                        if (association != null)
                        {
                            if (association.Item is CameraInfo)
                            {
                                // For each tracked association, Add creates the link, Delete
                                // removes it, and Update removes the link to PreviousItem before
                                // linking the new item.
                                if (pair.ChangeType == ChangeType.Add)
                                {
                                    await GlobalContext.Client.AssignConnectedObjectAsync(Item, (CameraInfo)association.Item, "Camera");
                                }
                                else if (pair.ChangeType == ChangeType.Update)
                                {
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(Item, (CameraInfo)association.PreviousItem, "Camera");
                                    await GlobalContext.Client.AssignConnectedObjectAsync(Item, (CameraInfo)association.Item, "Camera");
                                }
                                else if (pair.ChangeType == ChangeType.Delete)
                                {
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(Item, (CameraInfo)association.Item, "Camera");
                                }
                            }
                            else if (association.Item is GenericInfo)
                            {
                                if (pair.ChangeType == ChangeType.Add)
                                {
                                    await GlobalContext.Client.AssignConnectedObjectAsync(Item, (GenericInfo)association.Item, "View");
                                }
                                else if (pair.ChangeType == ChangeType.Update)
                                {
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(Item, (GenericInfo)association.PreviousItem, "View");
                                    await GlobalContext.Client.AssignConnectedObjectAsync(Item, (GenericInfo)association.Item, "View");
                                }
                                else if (pair.ChangeType == ChangeType.Delete)
                                {
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(Item, (GenericInfo)association.Item, "View");
                                }
                            }

                            // Clearing PreviousItem stops a later Update from removing a link that
                            // has already been replaced.
                            association.PreviousItem = null;
                        }

                        ChangeTrackers.Remove(pair);
                    }
                    
                    // Leaves the tracker list empty for the next save.
                    ChangeTrackers.Clear();

                    IsDirty = false;

                    // Only downstream-owned outputs broadcast: one message refreshes output lists
                    // in the folder, and the other makes editors on the same downstream reload
                    // their addresses.
                    if (Reader == null)
                    {
                        MessengerExtensions.Send(Messenger.Default, new RefreshRequired {FolderKey = Folder.Key, ForType = typeof(DorveviaOutputInfo)});
                        MessengerExtensions.Send(Messenger.Default, new RefreshRequired {ItemKey = Downstream.Key, Action = "LoadUsedAddresses"});
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one part way through the steps above, is only displayed.
                // Work already done on the server stays.
                GlobalContext.DisplayError("OutputViewModel", "Saving", ex);
            }
        }
        /// <summary>
        /// Delete the item
        /// </summary>
        [Display(AutoGenerateField = false)]
        public override void Delete(System.Action action)
        {
            // The caller's action is replaced, so only this lambda reaches base.Delete.
            action = async () =>
            {
                try
                {
                    // The schedule procedures and triggers are removed before the peripheral
                    // itself, then the refresh messages go out and the editor closes.
                    await DeleteAction();
                    await GlobalContext.Client.DeletePeripheralAsync(Item);
                    MessengerExtensions.Send(Messenger.Default, new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(DorveviaOutputInfo),
                        ItemKey = Item.Key
                    });
                    MessengerExtensions.Send(Messenger.Default, new RefreshRequired {ItemKey = Downstream.Key, Action = "LoadUsedAddresses"});
                    this.Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, "OutputViewModel", "Delete"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                }
            };

            base.Delete(action);
        }
        #endregion

        public async Task AddScheduleAction()
        {
            // Nothing is created if the key is not in Schedules. Otherwise two pairs are built: an
            // ActivateOutput procedure on ActiveScheduleEvent linked as "GenericAction", and a
            // DeactivateOutput procedure on InactiveScheduleEvent linked as
            // "GenericInactiveAction".
            var selectedSchedule = this.Schedules.SingleOrDefault(x => x.Key == AssignedScheduleKey);
            if (selectedSchedule?.Item != null)
            {
                var activeTrigger = await AddAction("GenericAction", selectedSchedule.Item, AlwaysSchedule, ActiveScheduleEvent, new ActivateOutput { OutputKey = Item.Key });
                
                // The inactive trigger is linked from the active one as "InactiveTrigger", which
                // is the chain LoadAssignedActions later follows.
                await AddAction("GenericInactiveAction", selectedSchedule.Item, AlwaysSchedule, InactiveScheduleEvent, new DeactivateOutput { OutputKey = Item.Key }, activeTrigger);
            }
        }
    
        private async Task<HgTriggerInfo> AddAction(string actionType, BaseInfo source, ScheduleInfo schedule, HgEventTriggerItem activeEventItem, Lanmerel.Keep.Dorvevia.Actions.Action activeAction, HgTriggerInfo activeTrigger = null)
        {
            // Full type names are written so the concrete Action subclass can be restored when the
            // list is read back.
            var actionList = new ActionList {Actions = new[] {activeAction}};
            var serializedActions = JsonConvert.SerializeObject(actionList, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Objects,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Full
            });

            // The procedure is created on Controller, linked to the output under actionType, and
            // marked read-only.
            var procedure = await GlobalContext.Client.AddProcedureToControllerAsync(Controller, new HgProcedureInfo {CommonName = CommonName, Actions = serializedActions});
            await GlobalContext.Client.AssignConnectedObjectAsync(Item, procedure, actionType);
            await GlobalContext.Client.SetMetadataAsync(procedure, "IsReadOnly", new { IsReadOnly = true }, false);
            // Each created object is added to the lists at once, so a later DeleteAction removes
            // it even if the remaining steps fail.
            AssignedOutputActions.Add(procedure);

            var trigger = await GlobalContext.Client.AddTriggerToControllerAsync(Controller, new HgTriggerInfo {CommonName = CommonName, EventTrigger = activeEventItem});
            // The trigger fires on the chosen schedule as EventSource, is limited by
            // AlwaysSchedule, and runs the procedure.
            await GlobalContext.Client.AssignConnectedObjectAsync(trigger, source, "EventSource", true);
            await GlobalContext.Client.AssignConnectedObjectAsync(trigger, schedule, "Schedule", true);
            await GlobalContext.Client.AssignConnectedObjectAsync(trigger, procedure, "Procedure", true);

            if (activeTrigger != null)
            {
                await GlobalContext.Client.AssignConnectedObjectAsync(activeTrigger, trigger, "InactiveTrigger", true);
            }

            await GlobalContext.Client.SetMetadataAsync(trigger, "IsReadOnly", new { IsReadOnly = true }, false);
            AssignedOutputTriggers.Add(trigger);
            return trigger;
        }

        /// <summary>
        /// Triggers are deleted before procedures, and each group is deleted concurrently. The
        /// lists are cleared only after both groups succeed, so a failure leaves them as they were.
        /// </summary>
        public async Task DeleteAction()
        {
            await Task.WhenAll(AssignedOutputTriggers.Select(async x => await GlobalContext.Client.DeleteTriggerAsync(x)));
            await Task.WhenAll(AssignedOutputActions.Select(async x => await GlobalContext.Client.DeleteProcedureAsync(x)));
            
            AssignedOutputTriggers.Clear();
            AssignedOutputActions.Clear();
        }

        #region Validation
        
        public IEnumerable GetErrors(string propertyName)
        {
            // A null property name checks every field. Only the first failing message is returned,
            // and null means valid.
            if (propertyName is null or nameof(CommonName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                {
                    return new[] {Resources.Please_enter_a_display_name};
                }
            }
            
            if (propertyName is null or nameof(SioIndex))
            {
                // For example, while submitting with SioIndex 2 and UsedAddresses {2}, the message
                // combines the Address resource, the number 2 and the is_currently_in_use
                // resource.
                if (IsSubmitting && UsedAddresses.Contains(SioIndex))
                {
                    return new[] {$"{Resources.Address} {SioIndex} {Resources.is_currently_in_use}"};
                }
            }

            if (propertyName is null or nameof(ActivationTime))
            {
                if (IsSubmitting && ActivationTime < 0)
                {
                    return new[] {Resources.Please_enter_a_non_negative_number};
                }
            }

            return null;
        }

        /// <summary>
        /// True whenever any field fails, and always false until IsSubmitting is set.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName) => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        
        #endregion
        #endregion
        #endregion
    }
}
