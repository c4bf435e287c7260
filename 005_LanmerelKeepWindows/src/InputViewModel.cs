/*
 * Backs an editor for one input peripheral, attached either directly to a downstream device or to
 * a reader, and reads and writes the wrapped item's fields through the base class item-property
 * helpers. The static Create factories build the instance and apply defaults. Initialize then
 * reads the downstream's hardware mapping and loads used addresses, camera and view lists and
 * their assignments in parallel, and only after that loads the behaviour names, which depend on
 * the loaded item. The behaviour is picked as a display name and mapped back to a number by its
 * position in BehaviorValues, with a separate enum when the downstream is Ac_1Info or Ac_1PInfo.
 * Saving creates or updates the peripheral, replays tracked camera and view association changes,
 * and sends refresh messages that other editors, including this one's constructor handler, react
 * to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection.Emit;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public class InputViewModel : DocumentViewModel<DorveviaInputInfo>, System.ComponentModel.INotifyDataErrorInfo
    {

        /// <summary>
        /// Backing flag for IsSubmitting. While it is false, GetErrors reports nothing, so
        /// validation messages appear only once a save has been attempted.
        /// </summary>
        private bool isSubmitting;

        #region Public Properties

        /// <summary>
        /// Input address on the downstream. The value -1 means LoadUsedAddresses found no free
        /// address, and GetErrors reports that when submitting.
        /// </summary>
        public int SioIndex
        {
            get => GetItemProperty(() => SioIndex);
            set => SetItemProperty(() => SioIndex, value);
        }

        /// <summary>
        /// Reads and writes the same numeric Item.Behaviour as Behaviour, but as a BehaviourAC1
        /// value, for use when IsAC1Downstream is true. It writes the item field directly, so it
        /// raises its own change notification.
        /// </summary>
        public BehaviourAC1 BehaviourAC1
        {
            get { return (BehaviourAC1)Item.Behaviour; }
            set
            {
                Item.Behaviour = (int)value;
                RaisePropertyChanged(() => BehaviourAC1);
            }
        }

        public Behaviour Behaviour
        {
            get => GetItemProperty(() => Behaviour);
            set => SetItemProperty(() => Behaviour, value);
        }

        /// <summary>
        /// Shared store for both BehaviorConverter and BehaviorConverterAC1, holding the selected
        /// display name.
        /// </summary>
        public string _behaviorConverter { get; set; }
        /// <summary>
        /// Maps a display name from Behaviors to the value at the same position in BehaviorValues,
        /// which relies on LoadBehaviors building both lists in the same order. For example,
        /// picking the third name sets the third value. A name that is not in the list gives index
        /// -1 and the lookup throws. The exception is caught, so Behaviour keeps its previous
        /// value, and the same happens while BehaviorValues is still null.
        /// </summary>
        public string BehaviorConverter
        {
            get => _behaviorConverter;
            set
            {
                _behaviorConverter = value;
                try
                {
                    Behaviour = (Behaviour)BehaviorValues[Behaviors.IndexOf(_behaviorConverter)];
                }
                catch { }


            }
        }

        /// <summary>
        /// Same index mapping as BehaviorConverter, but it writes through BehaviourAC1. Both
        /// properties share one stored name.
        /// </summary>
        public string BehaviorConverterAC1
        {
            get => _behaviorConverter;
            set
            {
                _behaviorConverter = value;
                try
                {
                    BehaviourAC1 = (BehaviourAC1)BehaviorValues[Behaviors.IndexOf(_behaviorConverter)];
                }
                catch { }
            }
        }

        /// <summary>
        /// GetErrors rejects negative values on submit. The reader factory defaults this to 2 for
        /// Rex and 4 for Contact on new items.
        /// </summary>
        public int Debounce
        {
            get => GetItemProperty(() => Debounce);
            set => SetItemProperty(() => Debounce, value);
        }

        public int? EntryDelay
        {
            get => GetItemProperty(() => EntryDelay);
            set => SetItemProperty(() => EntryDelay, value);
        }

        public int? ExitDelay
        {
            get => GetItemProperty(() => ExitDelay);
            set => SetItemProperty(() => ExitDelay, value);
        }

        public LatchMode LatchMode
        {
            get => GetItemProperty(() => LatchMode);
            set => SetItemProperty(() => LatchMode, value);
        }

        /// <summary>
        /// Nullable. The factories replace a null with 2, or with 0 for a new Rex input under a
        /// reader.
        /// </summary>
        public int? HoldTime
        {
            get => GetItemProperty(() => HoldTime);
            set => SetItemProperty(() => HoldTime, value);
        }

        /// <summary>
        /// Exposes the negation of the stored flag in both directions. The getter returns true when
        /// the stored value is false, and the setter inverts before storing, so assigning true
        /// stores false.
        /// </summary>
        public bool IsDisabled
        {
            get => GetItemProperty(() => IsDisabled) == false ? true : false;
            set
            {
                value = value == false ? true : false;
                SetItemProperty(() => IsDisabled, value);
                RaisePropertyChanged(() => IsDisabled);
            }
        }

        /// <summary>
        /// Decides which enum, value list and converter property apply. It is evaluated from
        /// Downstream on each read, so it is false until Downstream has been set.
        /// </summary>
        public bool IsAC1Downstream
        {
            get
            {
                return Downstream is Ac_1Info || Downstream is Ac_1PInfo;
            }
        }

        public DorveviaDownstreamInfo Downstream { get; set; }
        public DorveviaReaderInfo Reader { get; set; }
        /// <summary>
        /// SioIndex values of the downstream's other inputs. The item itself is excluded, so its
        /// own address is not counted as taken.
        /// </summary>
        private ObservableCollection<int> UsedAddresses { get; set; } = new ObservableCollection<int>();
        /// <summary>
        /// Addresses offered for selection: 0 up to MaxInputs - 1, minus UsedAddresses, minus the
        /// withheld hub addresses where those apply.
        /// </summary>
        public virtual ObservableCollection<TwoWayBindableTuple<int, string>> AvailableAddresses { get; set; } = new ObservableCollection<TwoWayBindableTuple<int, string>>();
        public virtual ObservableCollection<AssociationViewModel> Cameras { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<string> Behaviors { get; set; } = new ObservableCollection<string>();
        public virtual ObservableCollection<AssociationViewModel> AssignedCameras { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AssociationViewModel> Views { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AssociationViewModel> AssignedViews { get; set; } = new ObservableCollection<AssociationViewModel>();
        /// <summary>
        /// Reader peripheral kind, set only by the reader factory and passed to
        /// AddPeripheralToReaderAsync when a new item is saved.
        /// </summary>
        private ReaderPeripheralTypes Type { get; set; }
        private int MaxInputs { get; set; }

        /// <summary>
        /// Hardware-mapped peripheral addresses, tried first when a default address is picked.
        /// Initialize replaces a null with an empty array.
        /// </summary>
        private HardwareMappingItemModel[] InputMappings { get; set; }

        #endregion

        #region Bound Commands

        /// <summary>
        /// Numeric behaviour values that run parallel to Behaviors, index for index.
        /// </summary>
        public virtual List<int> BehaviorValues { get; set; }

        /// <summary>
        /// Executed by Saving before tracked associations are sent. The null-conditional call skips
        /// it when it is not set.
        /// </summary>
        public virtual DelegateCommand RefreshCameraAssociationsCommand { get; set; }

        public virtual DelegateCommand RefreshViewAssociationsCommand { get; set; }

        #endregion

        /// <summary>
        /// True only when the license for the current folder allows at least one camera.
        /// </summary>
        public virtual bool EnableVideoManagement
        {
            get { return GlobalContext.GetLicenseCameraCount(GlobalContext.CurrentFolder) > 0; }
        }

        /// <summary>
        /// Shows the loading state while the editor is active but has not finished initializing.
        /// </summary>
        public override bool ShowLoading
        {
            get { return IsActive && !IsInitialized; }
        }

        #region Constructors

        /// <summary>
        /// Protected: the factories create instances through ViewModelSource.Create, which wraps
        /// this constructor.
        /// </summary>
        protected InputViewModel(DorveviaInputInfo item) : base(item)
        {
            // Handles refresh broadcasts, including those this class sends from Saving and Delete.
            // The handler reads Downstream, so it expects a factory to have set Downstream first.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // A delete of the downstream itself, or of an object linked to it, closes a
                // directly attached input without saving. Inputs under a reader ignore this.
                if (Reader == null && (Downstream.ObjectLinks.Any(y => y.LinkedObjectKey == x.ItemKey) || x.ItemKey == Downstream.Key))
                {
                    if (x.Action == "Delete")
                    {
                        CloseWithoutSaving();
                    }
                }
                // Reloads scoped to the folder: the camera list, the view list, or the behaviour
                // names when a controller announces LoadBehaviors.
                if (x.FolderKey == Folder.Key)
                {
                    if (x.ForType == typeof(CameraInfo))
                    {
                        await LoadCameras();
                    }
                    if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "View")
                    {
                        await LoadViews();
                    }
                    if (x.ForType == typeof(ControllerInfo) && x.Action == "LoadBehaviors")
                    {
                        // LoadBehaviors sets the behaviour again through the converter, which can
                        // flag the editor dirty. The flag is cleared afterwards only if it was
                        // clear before, so a reload alone leaves no unsaved changes.
                        var alreadyDirty = IsDirty;
                        
                        await LoadBehaviors();
                        RaisePropertyChanged(() => Behaviors);
                        RaisePropertyChanged(() => BehaviorConverter);
                        RaisePropertyChanged(() => BehaviorConverterAC1);
                        if (alreadyDirty == false)
                        {
                            IsDirty = false;
                        }
                    }
                }
                // Sent by Saving and Delete of any directly attached input on the same downstream,
                // so every open editor for that downstream recomputes its free addresses.
                if (x.ItemKey == Downstream.Key && x.Action == "LoadUsedAddresses")
                {
                    await LoadUsedAddresses();
                }
            });
        }

        #endregion

        #region Factories

        /// <summary>
        /// Builds an editor for an input attached directly to a downstream. Reader stays null,
        /// which sends Saving to AddPeripheralToDownStreamAsync and enables the refresh broadcasts.
        /// IsDirty is reset last because the defaults above go through the property setters.
        /// </summary>
        public static Task<InputViewModel> Create(FolderInfo folder, DorveviaDownstreamInfo downstream, DorveviaInputInfo input)
        {
            var obj = ViewModelSource.Create(() => new InputViewModel(input));
            obj.Folder = folder;
            obj.HoldTime = obj.HoldTime ?? 2;
            obj.Caption = obj.CommonName ?? Properties.Resources.New_Input;
            obj.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/input.png"));
            obj.Downstream = downstream;
            obj.IsDirty = false;
            return Task.FromResult(obj);
        }

        /// <summary>
        /// Builds an editor for an input belonging to a reader. Defaults apply only to a new item
        /// with a null Key. Rex gets request-to-exit, debounce 2 and, if unset, hold time 0.
        /// Contact gets egress switch, debounce 4 and, if unset, hold time 2.
        /// </summary>
        public static Task<InputViewModel> Create(FolderInfo folder, DorveviaReaderInfo reader, ReaderPeripheralTypes type, DorveviaInputInfo input, DorveviaDownstreamInfo downstream, int? sioIndex = null)
        {
            var obj = ViewModelSource.Create(() => new InputViewModel(input));
            if (obj.Item.Key == null)
            {
                if (type == ReaderPeripheralTypes.Rex)
                {
                    // Writes Item.Behaviour directly and tests the downstream argument, because
                    // Downstream, and with it IsAC1Downstream, is assigned further down.
                    obj.Item.Behaviour = downstream is Ac_1Info || downstream is Ac_1PInfo ? (int)BehaviourAC1.RequestToExit : (int)Behaviour.RequestToExit;
                    obj.Debounce = 2;
                    obj.HoldTime = obj.HoldTime ?? 0;
                }
                if (type == ReaderPeripheralTypes.Contact)
                {
                    obj.Item.Behaviour = downstream is Ac_1Info || downstream is Ac_1PInfo ? (int)BehaviourAC1.EgressSwitch : (int)Behaviour.EgressSwitch;
                    obj.Debounce = 4;
                    obj.HoldTime = obj.HoldTime ?? 2;
                }

                if (sioIndex != null)
                    obj.SioIndex = sioIndex.Value;
            }
            obj.Folder = folder;
            obj.Caption = obj.CommonName ?? Properties.Resources.New_Input;
            obj.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/input.png"));
            obj.Downstream = downstream;
            obj.Reader = reader;
            obj.Type = type;
            obj.IsDirty = false;
            return Task.FromResult(obj);
        }

        #endregion

        /// <summary>
        /// The hardware mapping is read first because LoadUsedAddresses needs MaxInputs and
        /// InputMappings. The six loads then run concurrently. LoadBehaviors waits for them because
        /// it reads the current behaviour from the loaded item. While the editor is uninitialized
        /// the loaders rethrow their errors, so any failure lands here, shows a message and closes
        /// the editor.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                var hmap = GlobalContext.GetHardwareMappingForDownstream(Downstream);
                MaxInputs = hmap.MaxInputs;
                InputMappings = hmap.InputMappings ?? new HardwareMappingItemModel[] { };
                await Task.WhenAll(LoadItem(), LoadUsedAddresses(), LoadAssignedCameras(), LoadCameras(), LoadAssignedViews(), LoadViews());
                await LoadBehaviors();
                // Attached after loading because the loads replace these collections, and the
                // handlers must sit on the final instances.
                AddCollectionChangedEventHandler(AssignedCameras);
                AddCollectionChangedEventHandler(AssignedViews);
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(InputViewModel), nameof(Initialize)),
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error,
                    MessageBoxResult.OK);
                Close();
            }
        }

        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to the lookup lists and to EnableVideoManagement are kept from the base
            // handler. Every other property change reaches it.
            if (e.PropertyName != nameof(UsedAddresses) && e.PropertyName != nameof(AvailableAddresses) &&
                e.PropertyName != nameof(Cameras) && e.PropertyName != nameof(Views) && e.PropertyName != nameof(EnableVideoManagement))
            {
                base.OnPropertyChanged(sender, e);
            }

            switch (e.PropertyName)
            {
                case nameof(CommonName):
                    // The caption follows the name, falling back to the new-input text when the
                    // name is blank.
                    Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Input;
                    break;
            }
        }

        /// <summary>
        /// Example: with MaxInputs 4 and another input at address 1, UsedAddresses is {1} and the
        /// offered addresses are 0, 2 and 3, labelled "0 (IN 1)", "2 (IN 3)" and "3 (IN 4)".
        /// </summary>
        private async Task LoadUsedAddresses()
        {
            try
            {
                var peripherals = await GlobalContext.Client.GetPeripheralsForDownstreamAsync(Downstream);
                UsedAddresses = new ObservableCollection<int>(peripherals.OfType<DorveviaInputInfo>().Where(x => x.Key != Item.Key).Select(x => x.SioIndex));
                AvailableAddresses = new ObservableCollection<TwoWayBindableTuple<int, string>>(Enumerable.Range(0, MaxInputs).Except(UsedAddresses).Select(x => new TwoWayBindableTuple<int, string>{ Item = x, Label = $"{x} (IN {x + 1})" }));
                // For these two hub downstream types, a fixed set of addresses is also removed
                // from the choices.
                if (Downstream is AperioHubInfo || Downstream is AperioHub40Info)
                {
                    AvailableAddresses = new ObservableCollection<TwoWayBindableTuple<int, string>>(AvailableAddresses.Select(x => x.Item).Except(new[] { 2, 5, 8, 11, 14, 17, 20, 23 }).Select(x => new TwoWayBindableTuple<int, string> { Item = x, Label = $"{x} (IN {x + 1})" }));
                }
                // Only a new, directly attached input gets an automatic address. It gets one
                // before initialization, when SioIndex is -1, or when its current value is no
                // longer offered.
                if (Reader == null && Item.Key == null)
                {
                    if (IsInitialized == false || SioIndex == -1 || AvailableAddresses.Any(x => x.Item == SioIndex) == false)
                    {
                        // Picks the first hardware-mapped address not in use, otherwise the first
                        // available address, otherwise -1. For example, mappings 0 and 1 with 0 in
                        // use give 1. With both mapped addresses in use and only 3 available, the
                        // result is 3.
                        SioIndex = InputMappings.Select(x => x.PeripheralAddress).Except(UsedAddresses).Any() ? InputMappings.Select(x => x.PeripheralAddress).Except(UsedAddresses).First() : (AvailableAddresses.Select(x => x.Item).Any() ? AvailableAddresses.Select(x => x.Item).First() : -1);
                    }
                }
            }
            catch (Exception e)
            {
                // During Initialize the error is rethrown so Initialize can report it and close.
                // On a later, message-triggered reload it is handled here and the editor stays
                // open.
                if (IsInitialized == false)
                    throw e;
                GlobalContext.HandleException(e, nameof(InputViewModel), nameof(LoadUsedAddresses));
            }
        }

        public async Task LoadAssignedCameras()
        {
            try
            {
                // Only a saved item, with a non-null Key, can have connections. A new item keeps
                // the empty collection.
                if (Item.Key != null)
                {
                    var objects = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Camera");
                    AssignedCameras =
                        new ObservableCollection<AssociationViewModel>(
                            objects.OfType<CameraInfo>()
                                .OrderBy(x => x.CommonName)
                                .Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception e)
            {
                if (IsInitialized == false)
                    throw e;
                GlobalContext.HandleException(e, nameof(InputViewModel), nameof(LoadAssignedCameras));
            }
        }

        public async Task LoadCameras()
        {
            try
            {
                // Without read permission on cameras, the list keeps its current contents.
                if (GlobalContext.HasReadPermission("Camera"))
                {
                    var cameras = await GlobalContext.Client.GetCamerasAsync(Folder);
                    Cameras = new ObservableCollection<AssociationViewModel>(cameras.Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception e)
            {
                if (IsInitialized == false)
                    throw e;
                GlobalContext.HandleException(e, nameof(InputViewModel), nameof(LoadCameras));
            }
        }

        public async Task LoadAssignedViews()
        {
            try
            {
                // Same flow as LoadAssignedCameras, restricted to connected generic objects of
                // kind View and sorted by name.
                if (Item.Key != null)
                {
                    var objects = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "View");
                    AssignedViews =
                        new ObservableCollection<AssociationViewModel>(
                            objects.OfType<GenericInfo>()
                                .OrderBy(x => x.CommonName)
                                .Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception e)
            {
                if (IsInitialized == false)
                    throw e;
                GlobalContext.HandleException(e, nameof(InputViewModel), nameof(LoadAssignedViews));
            }
        }

        public async Task LoadViews()
        {
            try
            {
                // Without read permission on generics, the view list keeps its current contents.
                if (GlobalContext.HasReadPermission("Generic"))
                {
                    var generics = await GlobalContext.Client.GetGenericsAsync(Folder, "View");
                    Views = new ObservableCollection<AssociationViewModel>(generics.Select(x => new AssociationViewModel(x, true)));
                }
            }
            catch (Exception e)
            {
                if (IsInitialized == false)
                    throw e;
                GlobalContext.HandleException(e, nameof(InputViewModel), nameof(LoadViews));
            }
        }

        /// <summary>
        /// Builds BehaviorValues and Behaviors as parallel lists so the converter properties can
        /// map by position. Custom table entries are then renamed after the controller's linked
        /// input scanners, and the current behaviour is selected again.
        /// </summary>
        public async Task LoadBehaviors()
        {
            try
            {
                BehaviorValues = IsAC1Downstream ? new List<int> { (int)BehaviourAC1.NoFunction, (int)BehaviourAC1.RequestToExit, (int)BehaviourAC1.GeneralSupervised, (int)BehaviourAC1.EgressSwitch, (int)BehaviourAC1.Duress, (int)BehaviourAC1.Intrusion, (int)BehaviourAC1.DryRelayContacts0, (int)BehaviourAC1.DryRelayContacts1, (int)BehaviourAC1.DryRelayContacts2, (int)BehaviourAC1.DryRelayContacts3 } : new List<int> { (int)Behaviour.EgressSwitch, (int)Behaviour.RequestToExit, (int)Behaviour.GenericSupervised, (int)Behaviour.TamperDetection, (int)Behaviour.ArmTrigger, (int)Behaviour.DisarmTrigger, (int)Behaviour.AccessDisableTrigger, (int)Behaviour.AccessEnableTrigger };
                var behaviors = (IsAC1Downstream ? BehaviorValues.Select(x => (BehaviourAC1)x).Select(y => y.GetDisplayName()) : BehaviorValues.Select(x => (Behaviour)x).Select(y => y.GetDisplayName()));
                var behaviorNames = new ObservableCollection<string>(behaviors);
                // The index is taken from the standard names before any renaming, so it still
                // points at the right slot after a custom table entry gets a scanner's name.
                var behaviorIndex = IsAC1Downstream ? behaviorNames.IndexOf(BehaviourAC1.GetDisplayName()) : behaviorNames.IndexOf(Behaviour.GetDisplayName());
                // Uses the first connected controller. With none, inputs is null and the loop runs
                // over an empty sequence.
                var controller = (await GlobalContext.Client.GetConnectedObjectsAsync(Downstream, "Controller")).FirstOrDefault();
                // The filter uses Contains, but the switch below matches only the exact relations
                // .0 to .3. Any other scanner relation is ignored.
                var inputs = controller?.ObjectLinks.Where(x => x.Relation.Contains("InputScanner"));
                foreach (var input in inputs ?? Enumerable.Empty<ObjectLinkItem>())
                {
                    switch (input.Relation)
                    {
                        case "InputScanner.0":
                            ReplaceBehaviorName(behaviorNames, Properties.Resources.Custom_Table1, input.CommonName);
                            break;
                        case "InputScanner.1":
                            ReplaceBehaviorName(behaviorNames, Properties.Resources.Custom_Table2, input.CommonName);
                            break;
                        case "InputScanner.2":
                            ReplaceBehaviorName(behaviorNames, Properties.Resources.Custom_Table3, input.CommonName);
                            break;
                        case "InputScanner.3":
                            ReplaceBehaviorName(behaviorNames, Properties.Resources.Custom_Table4, input.CommonName);
                            break;

                    }

                }

                Behaviors = new ObservableCollection<string>(behaviorNames);
                
                // Setting the converter writes the same behaviour back to the item and notifies
                // the bound selection. If the stored behaviour is not in the list, index -1 leaves
                // the selection untouched.
                if (IsAC1Downstream && behaviorIndex >= 0)
                {
                    BehaviorConverterAC1 = behaviorNames[behaviorIndex];
                    RaisePropertyChanged(() => BehaviorConverterAC1);
                }
                else if (behaviorIndex >= 0)
                {
                    BehaviorConverter = behaviorNames[behaviorIndex];
                    RaisePropertyChanged(() => BehaviorConverter);
                }
            }
            catch (Exception e)
            {
                if (IsInitialized == false)
                    throw e;
                GlobalContext.HandleException(e, nameof(InputViewModel), nameof(LoadBehaviors));
            }
        }

        /// <summary>
        /// Replaces the first occurrence of label with name, and does nothing when label is not in
        /// the list.
        /// </summary>
        private static void ReplaceBehaviorName(ObservableCollection<string> names, string label, string name)
        {
            var index = names.IndexOf(label);
            if (index >= 0)
                names[index] = name;
        }

        [Display(AutoGenerateField = false)]
        public override async Task Saving()
        {
            try
            {
                // Turning on submission activates GetErrors. If any error exists, nothing is sent
                // and the bound controls show the messages.
                IsSubmitting = true;
                if (!HasErrors)
                {

                    // An empty Href marks an item that was never saved. It is added under the
                    // reader or the downstream, and the returned item, now carrying its key,
                    // replaces Item so the association calls below refer to it. An existing item
                    // is sent only when it is dirty.
                    if (string.IsNullOrEmpty(Href))
                    {
                        if (Reader != null)
                        {
                            var newpraddinfo = await GlobalContext.Client.AddPeripheralToReaderAsync(Reader, Type, Item);
                            Item = (DorveviaInputInfo)newpraddinfo;
                        }
                        else
                        {
                            Item = await GlobalContext.Client.AddPeripheralToDownStreamAsync(Downstream, Item);
                        }
                    }
                    else if (IsDirty)
                        await GlobalContext.Client.UpdatePeripheralAsync(Item);
                    RefreshCameraAssociationsCommand?.Execute(null);
                    RefreshViewAssociationsCommand?.Execute(null);
                    // Iterates over a copy because handled trackers are removed inside the loop.
                    // Each association change becomes one or two server calls: Create assigns,
                    // Update removes the previous object and then assigns the new one, and Delete
                    // removes.
                    foreach (var tracker in ChangeTrackers.ToList())
                    {
                        if (tracker.KeepObject is AssociationViewModel association)
                        {
                            if (association.Item is CameraInfo)
                            {
                                if (tracker.ChangeType == ChangeType.Create)
                                {
                                    await GlobalContext.Client.AssignConnectedObjectAsync(Item, association.Item as CameraInfo, "Camera");
                                }
                                else if (tracker.ChangeType == ChangeType.Update)
                                {
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(Item, association.PreviousItem as CameraInfo, "Camera");
                                    await GlobalContext.Client.AssignConnectedObjectAsync(Item, association.Item as CameraInfo, "Camera");
                                }
                                else if (tracker.ChangeType == ChangeType.Delete)
                                {
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(Item, association.Item as CameraInfo, "Camera");
                                }
                            }
                            else if (association.Item is GenericInfo)
                            {
                                if (tracker.ChangeType == ChangeType.Create)
                                {
                                    await GlobalContext.Client.AssignConnectedObjectAsync(Item, association.Item as GenericInfo, "View");
                                }
                                else if (tracker.ChangeType == ChangeType.Update)
                                {
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(Item, association.PreviousItem as GenericInfo, "View");
                                    await GlobalContext.Client.AssignConnectedObjectAsync(Item, association.Item as GenericInfo, "View");
                                }
                                else if (tracker.ChangeType == ChangeType.Delete)
                                {
                                    await GlobalContext.Client.RemoveConnectedObjectAsync(Item, association.Item as GenericInfo, "View");
                                }
                            }
                            // Once its change has been sent, the association drops its previous
                            // object and its tracker.
                            association.PreviousItem = null;
                            ChangeTrackers.Remove(tracker);
                        }
                    }
                    // Also clears trackers that are not associations, since the item itself was
                    // saved above.
                    ChangeTrackers.Clear();
                    // IsDirty is reset only after every server call succeeds. A failure jumps to
                    // the catch block and leaves the editor dirty.
                    IsDirty = false;
                    // Only directly attached inputs broadcast. One message refreshes the folder's
                    // input list, and the other tells editors on the same downstream to reload
                    // their used addresses.
                    if (Reader == null)
                    {
                        Messenger.Default.Send(new RefreshRequired
                        {
                            FolderKey = Folder.Key,
                            ForType = typeof(DorveviaInputInfo),
                            ItemKey = Item.Key,
                            CommonName = Item.CommonName
                        });
                        Messenger.Default.Send(new RefreshRequired
                        {
                            ItemKey = Downstream.Key,
                            Action = "LoadUsedAddresses"
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                GlobalContext.DisplayError(nameof(InputViewModel), nameof(Saving), exception);
            }
        }
        [Display(AutoGenerateField = false)]
        public override void Delete(Action action)
        {
            // Replaces the incoming action with one that deletes on the server, sends the same two
            // refreshes as Saving and closes the editor. base.Delete decides when that action
            // runs.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeletePeripheralAsync(Item);
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(DorveviaInputInfo),
                        ItemKey = Item.Key
                    });
                    Messenger.Default.Send(new RefreshRequired
                    {
                        ItemKey = Downstream.Key,
                        Action = "LoadUsedAddresses"
                    });
                    Close();
                }
                catch (Exception e)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(e, nameof(InputViewModel), nameof(Delete)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };
            base.Delete(action);
        }
        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                // Raising change for the validated properties makes bound controls query GetErrors
                // again, so errors show as soon as submitting starts.
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(nameof(CommonName));
                RaisePropertyChanged(nameof(SioIndex));
                RaisePropertyChanged(nameof(Debounce));
            }
        }

        /// <summary>
        /// Returns only the first error found, checking the name, an address in use, no free
        /// address and a negative debounce, in that order. A null property name checks all of them,
        /// which is how HasErrors calls it. Nothing is reported until IsSubmitting is true.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {

            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting == true && string.IsNullOrEmpty(CommonName))
                    return new[] { Properties.Resources.Please_enter_a_display_name};
            }
            if (propertyName == null || propertyName == nameof(SioIndex))
            {
                if (IsSubmitting == true && UsedAddresses.Contains(SioIndex))
                    return new[] { Properties.Resources.Address + " " + SioIndex + " " + Properties.Resources.is_currently_in_use };
            }
            if (propertyName == null || propertyName == nameof(SioIndex))
            {
                if (IsSubmitting == true && SioIndex == -1)
                    return new[] { Properties.Resources.All_available_addresses_are_in_use };
            }
            if (propertyName == null || propertyName == nameof(Debounce))
            {
                if (IsSubmitting == true && Debounce < 0)
                    return new[] { Properties.Resources.Please_enter_a_non_negative_number };
            }
            return null;
        }

        /// <summary>
        /// True whenever GetErrors with no property name finds any error. Saving uses it to stop
        /// before anything is sent to the server.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<System.ComponentModel.DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Raises ErrorsChanged for one property. A null or empty name refers to the whole object.
        /// </summary>
        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new System.ComponentModel.DataErrorsChangedEventArgs(propertyName));
        }
    }
}
