/*
 * Backs the edit window for a single iStar controller: it wraps an iStarControllerInfo, loads its
 * card formats, custom forms and readers, and writes changes back through GlobalContext.Client.
 * The async Initialize override runs every loader concurrently, then starts tracking edits to
 * AssignedCardFormats and clears IsDirty. Saving validates first, then adds or updates the
 * controller, then writes custom-form metadata, then replays the queued ChangeTrackers as
 * card-format association calls, which need the controller's Key to exist. A Messenger
 * subscription reloads card formats or custom forms when other windows report changes in the same
 * folder. Commands such as reboot are not calls to the device but published events linked to the
 * controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using CardFormatInfo = Lanmerel.Keep.WebApi.Model.CardFormatInfo;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Validation goes through INotifyDataErrorInfo, and errors only appear after IsSubmitting has
    /// been set by Saving.
    /// </summary>
    public class IstarControllerViewModel : DocumentViewModel<iStarControllerInfo>, INotifyDataErrorInfo
    {

        #region Properties

        /// <summary>
        /// Properties read with GetItemProperty/SetItemProperty live on the wrapped Item, not on
        /// the view model.
        /// </summary>
        public DateTime? LastUpdatedOn
        {
            get => GetItemProperty(() => LastUpdatedOn);
            set => SetItemProperty(() => LastUpdatedOn, value);
        }

        /// <summary>
        /// Converted to local time on every read; a null ping stays null.
        /// </summary>
        public DateTime? LastPing => this.GetItemProperty(() => this.LastPing)?.ToLocalTime();

        public string MacAddress
        {
            get => GetItemProperty(() => MacAddress);
            set => SetItemProperty(() => MacAddress, value);
        }

        /// <summary>
        /// Held on the view model rather than the Item; Initialize fills it from the info type name
        /// with "Info" removed, so iStarControllerInfo becomes "iStarController".
        /// </summary>
        public virtual string Type
        {
            get => GetProperty(() => Type);
            set => SetProperty(() => Type, value);
        }

        public string TimeZone
        {
            get => GetItemProperty(() => TimeZone);
            set => SetItemProperty(() => TimeZone, value);
        }

        public string Version
        {
            get => GetItemProperty(() => Version);
            set => SetItemProperty(() => Version, value);
        }

        /// <summary>
        /// Set by ValidateMacAddress at the start of each save: an empty or null MacAddress makes
        /// it true, any other value makes it false.
        /// </summary>
        public bool IsDisabled
        {
            get => GetItemProperty(() => IsDisabled);
            set => SetItemProperty(() => IsDisabled, value);
        }

        public virtual CardFormatInfo CardFormat { get; set; }

        /// <summary>
        /// Reset to true at the start of Saving; GetErrors only reports the MAC address error while
        /// this is false.
        /// </summary>
        private bool IsMacAddressAvailable { get; set; } = true;

        public virtual Dictionary<string, string> TimeZones { get; set; } = GlobalContext.GlobalTimeZones;

        public virtual IEnumerable<CustomFormItemViewModel> CustomFormItems { get; set; } = new List<CustomFormItemViewModel>();
        public virtual ObservableCollection<AssociationViewModel> CardFormats { get; set; } = new ObservableCollection<AssociationViewModel>();
        public virtual ObservableCollection<AssociationViewModel> AssignedCardFormats { get; set; } = new ObservableCollection<AssociationViewModel>();
        /// <summary>
        /// A public field rather than a property, replaced as a whole by LoadReadersForController
        /// once the controller has an Href.
        /// </summary>
        public ObservableCollection<iStarReaderInfo> Readers = new ObservableCollection<iStarReaderInfo>();

        /// <summary>
        /// Becomes true once the server has assigned a Key, which happens when Saving adds a new
        /// controller.
        /// </summary>
        public virtual bool IsControllerAdded => Item.Key != null;
        /// <summary>
        /// The stored flag is ANDed with IsControllerAdded, so all three address flags read false
        /// for an unsaved controller whatever value was set.
        /// </summary>
        public virtual bool HasAvailableReaderAddress
        {
            get => GetProperty(() => HasAvailableReaderAddress) && this.IsControllerAdded;
            set => SetProperty(() => HasAvailableReaderAddress, value);
        }
        public virtual bool HasAvailableInputAddress
        {
            get => GetProperty(() => HasAvailableInputAddress) && this.IsControllerAdded;
            set => SetProperty(() => HasAvailableInputAddress, value);
        }
        public virtual bool HasAvailableOutputAddress
        {
            get => GetProperty(() => HasAvailableOutputAddress) && this.IsControllerAdded;
            set => SetProperty(() => HasAvailableOutputAddress, value);
        }

        /// <summary>
        /// Pack URI into this assembly's resources, turned into CaptionImage by Initialize.
        /// </summary>
        public string ControlerGlyphPath => $@"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/controller.png";
        public virtual bool HasCustomForm { get; set; }
        public virtual bool IsCustomFormDirty { get; set; }
        public virtual bool IsUpdating { get; set; }
        /// <summary>
        /// With 16 assigned formats this returns true. It is re-raised after
        /// LoadAssignedCardFormats and on every AssignedCardFormats change through
        /// CollectionChanged.
        /// </summary>
        public bool IsMaximumCardFormatsReached => AssignedCardFormats.Count() >= 16;

        #endregion

        /// <summary>
        /// The subscription is keyed to this instance. A message for this folder reloads card
        /// formats or custom forms, depending on ForType and GenericTypeName.
        /// </summary>
        public IstarControllerViewModel(iStarControllerInfo item = null) : base(item)
        {
            Messenger.Default.Register(this, new Action<RefreshRequired>(async x =>
            {
                if (x.FolderKey == Folder.Key)
                {
                    if (x.ForType == typeof(CardFormatInfo))
                    {
                        await LoadCardFormats();
                    }
                    if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == "CustomForm")
                    {
                        await LoadCustomForms();
                    }
                }

                // Rename propagation ignores the folder check above: any card format entry whose
                // Key matches the message's ItemKey takes the new CommonName.
                if (x.ItemKey != null && x.CommonName != null)
                {
                    foreach (var cardFormat in this.CardFormats.Where(y => y.Key == x.ItemKey))
                    {
                        cardFormat.CommonName = x.CommonName;
                    }
                }
            }));
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // Changes to the listed properties are kept from the base handler; only other
            // properties, mostly the Item-backed ones, are forwarded to it.
            if (e.PropertyName != nameof(AssignedCardFormats) &&
                e.PropertyName != nameof(CardFormats) &&
                e.PropertyName != nameof(IsMaximumCardFormatsReached) &&
                e.PropertyName != nameof(Version) &&
                e.PropertyName != nameof(IsUpdating) &&
                e.PropertyName != nameof(CustomFormItems) &&
                e.PropertyName != nameof(HasCustomForm) &&
                e.PropertyName != nameof(IsCustomFormDirty) &&
                e.PropertyName != nameof(HasAvailableReaderAddress))
            {
                base.OnPropertyChanged(sender, e);
            }
            if (e.PropertyName == nameof(CommonName))
            {
                // A blank or whitespace-only name such as "  " falls back to the New_Controller
                // resource string for the window caption.
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Controller;
            }
        }

        /// <summary>
        /// Keys the enabled state to MAC presence: "" or null gives IsDisabled true, and any
        /// non-empty text gives false.
        /// </summary>
        private void ValidateMacAddress()
        {
            if (!string.IsNullOrEmpty(MacAddress))
            {
                IsDisabled = false;
                return;
            }
            IsDisabled = true;
        }

        /// <summary>
        /// Always re-raises IsMaximumCardFormatsReached, then forwards to base unless e is a
        /// PropertyChangedEventArgs for CommonName sent by a BaseViewModel&lt;BaseInfo&gt;. All
        /// other collection and property events reach the base handler.
        /// </summary>
        protected override void CollectionChanged(object sender, EventArgs e)
        {
            base.RaisePropertyChanged(() => IsMaximumCardFormatsReached);
            if (!(e is PropertyChangedEventArgs) || (!((PropertyChangedEventArgs) e).PropertyName.Equals(nameof(CommonName)) || !(sender is BaseViewModel<BaseInfo>)))
            {
                base.CollectionChanged(sender, e);
            }
        }

        /// <summary>
        /// Builds a DevExpress POCO proxy, which is what turns the virtual properties into
        /// change-notifying ones. controllerType needs a parameterless constructor and must be
        /// castable to iStarControllerInfo, or the cast throws.
        /// </summary>
        public static async Task<IstarControllerViewModel> Create(FolderInfo folder, Type controllerType)
        {
            var viewModel = ViewModelSource.Create(() => new IstarControllerViewModel((iStarControllerInfo )Activator.CreateInstance(controllerType)));
            viewModel.Initialize(folder, controllerType);
            // Awaiting a completed task keeps the async signature; the method finishes
            // synchronously.
            await Task.CompletedTask;
            return viewModel;
        }

        /// <summary>
        /// Opens an existing controller. Folder is set in the initializer and set again by
        /// Initialize.
        /// </summary>
        public static async Task<IstarControllerViewModel> Create(FolderInfo folder, iStarControllerInfo item)
        {
            var viewModel = ViewModelSource.Create(() => new IstarControllerViewModel(item)
            {
                Folder = folder,
            });
            viewModel.Initialize(folder, item.GetType());
            await Task.CompletedTask;
            return viewModel;
        }

        /// <summary>
        /// Here the caption uses ??, so an empty but non-null CommonName stays as an empty caption.
        /// OnPropertyChanged later falls back for blank names as well.
        /// </summary>
        private void Initialize(FolderInfo folder, Type type)
        {
            Caption = CommonName ?? Properties.Resources.New_Controller;
            CaptionImage = new BitmapImage(new Uri(ControlerGlyphPath));
            Folder = folder;
            Type = type.Name.Replace("Info", "");
        }

        protected override async Task Initialize()
        {
            try
            {
                // All five loads run in parallel. Most loaders rethrow while IsInitialized is
                // false, so one failure lands in the catch below and closes the window.
                // LoadCustomForms only logs its own errors and never closes it.
                await Task.WhenAll(LoadItem(), LoadAssignedCardFormats(), LoadCardFormats(), LoadCustomForms(), LoadReadersForController());
                // Hooked only after LoadAssignedCardFormats has replaced the collection. This way
                // the initial fill isn't tracked, and the handler sits on the instance the user
                // will edit.
                AddCollectionChangedEventHandler(AssignedCardFormats);
                GlobalContext.SetCustomFormData(Item, CustomFormItems);
                // A missing Status counts as not updating.
                IsUpdating = Item.Status?.IsUpdating ?? false;
                // Cleared last so that property changes raised while loading don't leave the
                // document marked as modified.
                IsDirty = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IstarControllerViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        private async Task LoadCustomForms()
        {
            try
            {
                // Without read permission on "Generic", nothing is loaded and CustomFormItems
                // keeps its previous value.
                if (GlobalContext.HasReadPermission("Generic"))
                {
                    // Fetches the folder's CustomForm generics, wraps each one, and keeps only
                    // forms whose Editor is Controller.
                    var formItems =
                        (from x in await GlobalContext.Client.GetGenericsAsync(Folder, GenericTypeNames.CustomForm)
                         select CustomFormItemViewModel.Create(x) into cf
                         where cf.Editor == Editor.Controller
                         select cf).ToList();
                    // On a reload triggered by the Messenger, each new form takes over the
                    // CustomData of the existing form with the same ApplicationName, so unsaved
                    // edits survive. A form with no match gets a fresh ExpandoObject. Two existing
                    // forms with the same ApplicationName make SingleOrDefault throw, which goes
                    // to the catch.
                    if (CustomFormItems != null)
                    {
                        
                        foreach (var customFormItem in formItems)
                        {
                            customFormItem.CustomData = CustomFormItems.SingleOrDefault(x => x.ApplicationName == customFormItem.ApplicationName)?.CustomData ?? new ExpandoObject();
                        }
                       
                    } 
                    CustomFormItems = formItems;
                    HasCustomForm = CustomFormItems.Any();

                    // CustomData must implement INotifyPropertyChanged for this cast;
                    // ExpandoObject does. Edits made before IsInitialized is true don't mark the
                    // form dirty.
                    foreach (var cf in CustomFormItems)
                    {                        
                        ((INotifyPropertyChanged)cf.CustomData).PropertyChanged += (sender, e) =>
                        {
                            if (IsInitialized)
                            {
                                IsCustomFormDirty = true;
                            }
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(IstarControllerViewModel), nameof(LoadCustomForms));
            }
        }

        private async Task LoadAssignedCardFormats()
        {
            try
            {
                // A new controller has no Key, so it has no server-side assignments to load and
                // the collection stays empty.
                if (Item.Key != null)
                {
                    if (GlobalContext.HasReadPermission("CardFormat"))
                    {
                        var assignedFormatsForController = await GlobalContext.Client.GetCardFormatsForControllerAsync(Item);
                        var assignedCardFormats = assignedFormatsForController.Select(x => x.CardFormatInfo);
                        // Replaces the collection, sorted by CommonName. The replacement is why
                        // Initialize attaches its change handler afterward.
                        this.AssignedCardFormats = new ObservableCollection<AssociationViewModel>(assignedCardFormats
                            .OrderBy(x=>x.CommonName)
                            .Select(x => new AssociationViewModel(x, true)));
                        base.RaisePropertyChanged(() => IsMaximumCardFormatsReached);
                    }
                }
            }
            catch (Exception e)
            {
                // While initializing, the exception goes up to Initialize, which shows it and
                // closes the window. Later reloads from the Messenger only log it.
                if (!IsInitialized) throw;
                GlobalContext.HandleException(e, nameof(IstarControllerViewModel), nameof(LoadAssignedCardFormats));
            }
        }

        private async Task LoadCardFormats()
        {
            try
            {
                if (Folder != null)
                {
                    // Picks the scope to search. A folder that is a non-shared InstanceInfo is
                    // used directly. Otherwise the single InstanceInfo connected through
                    // "InstanceScope" is used, or the folder itself if there is none. More than
                    // one connected instance makes SingleOrDefault throw.
                    var folderToSearch = Folder is InstanceInfo && !((InstanceInfo)Folder).IsSharedInstance() 
                        ? (InstanceInfo)Folder 
                        : (await GlobalContext.Client.GetConnectedObjectsAsync(Folder, "InstanceScope"))
                        .OfType<InstanceInfo>()
                        .SingleOrDefault() ?? Folder;

                    if (folderToSearch != null)
                    {
                        var cardFormats = await GlobalContext.Client.SearchAsync(folderToSearch, "type:CardFormat");
                        // The search may return mixed types, so only CardFormatInfo results become
                        // options.
                        this.CardFormats = new ObservableCollection<AssociationViewModel>(cardFormats.OfType<CardFormatInfo>().Select(x => new AssociationViewModel(x, true)));
                    }
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized) throw;
                GlobalContext.HandleException(e, nameof(IstarControllerViewModel), nameof(LoadCardFormats));
            }
        }

        private void LoadUsedAddresses()
        {
            try
            {
                if (Item.Key != null)
                {
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized) throw;
                GlobalContext.HandleException(e, nameof(IstarControllerViewModel), nameof(LoadUsedAddresses));
            }

        }

        private async Task LoadReadersForController()
        {
            try
            {
                // Readers are only fetched once the controller exists on the server, which is when
                // it has an Href.
                if (!string.IsNullOrEmpty(Href))
                {
                    // Asks for objects that reference this controller through "Controller" and
                    // drops any whose Key equals the controller's own Key.
                    Readers = new ObservableCollection<iStarReaderInfo>( (await GlobalContext.Client.GetReferencingObjectsAsync<iStarReaderInfo>(Item, "Controller"))?.Where(x => x.Key != Item.Key).OfType<iStarReaderInfo>());
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized) throw;
                GlobalContext.HandleException(e, nameof(IstarControllerViewModel), nameof(LoadReadersForController));
            }

        }

        /// <summary>
        /// Saving needs something to save: item edits, pending association trackers or custom-form
        /// edits. No save or delete may be running. A new controller (Key null) also needs create
        /// permission and an existing one needs update permission, e.g. a new controller with
        /// IsDirty true but only update permission can't be saved.
        /// </summary>
        public override bool CanSave() => (IsDirty || ChangeTrackers.Any() || IsCustomFormDirty) && !IsSaving && !IsDeleting && (Key == null && GlobalContext.HasCreatePermission("Controller") || Key != null && GlobalContext.HasUpdatePermission("Controller"));

        public override bool CanSaveClose() => CanSave();

        public override async Task Saving()
        {
            try
            {
                // Validation happens before anything is sent. Setting IsSubmitting raises change
                // events for CommonName and MacAddress, so bound editors ask GetErrors again. A
                // missing display name stops the whole save.
                IsMacAddressAvailable = true;
                ValidateMacAddress();
                IsSubmitting = true;
                if (!HasErrors)
                {
                    if (IsDirty)
                    {
                        if (string.IsNullOrEmpty(Href))
                        {
                            // The server's copy replaces Item so that Key and Href are filled. The
                            // association calls below need that Key.
                            Item = (iStarControllerInfo)await GlobalContext.Client.AddControllerAsync(Folder, Item);
                            RaisePropertyChanged(() => IsControllerAdded);
                        }
                        else
                        {
                            await GlobalContext.Client.UpdateControllerAsync(Item);
                        }
                    }

                    if (IsCustomFormDirty && Item?.Key != null && CustomFormItems != null)
                    {
                        // Reloads the Item first so that Item.Metadata shows what the server holds
                        // before it is compared.
                        await LoadItem();
                        foreach (var customFormItem in CustomFormItems)
                        {
                            // Metadata is written only for forms with at least one value, and only
                            // when no existing entry for that application has the same Values
                            // string. Forms with no data are skipped.
                            if (customFormItem.CustomData?.Count() > 0 &&
                                ((Item.Metadata == null) || 
                                 (Item.Metadata != null && 
                                  !Item.Metadata.Any(x => x.Application == customFormItem.ApplicationName.ToString() && x.Values == customFormItem.CustomData.ToString()))))
                            {
                                await GlobalContext.Client.SetMetadataAsync(Item, customFormItem.ApplicationName, customFormItem.CustomData, customFormItem.Item.ShouldPublishUpdateEvents);
                            }
                        }

                        IsCustomFormDirty = false;
                    }

                    // All of the steps below need a saved controller. If Key is still null,
                    // IsDirty and the trackers are left as they are.
                    if (Item.Key != null)
                    {
                        
                        // Iterates over a copy because each tracker is removed inside the loop. If
                        // an API call throws, the trackers already processed are gone and the rest
                        // remain for the next save.
                        foreach (var changeTracker in ChangeTrackers.ToList())
                        {
                            // Only trackers whose object is exactly an AssociationViewModel are
                            // replayed; any other tracker is simply removed.
                            if (changeTracker.KeepObject.GetType() == typeof(AssociationViewModel))
                            {
                                var association = changeTracker.KeepObject as AssociationViewModel;
                                if (association != null)
                                {
                                    if (association.Item is CardFormatInfo || association.Item is ControllerCardFormatInfo)
                                    {
                                        if (changeTracker.ChangeType == ChangeType.Add)
                                        {
                                            await GlobalContext.Client.AddCardFormatToControllerAsync(Item, (CardFormatInfo)association.Item);
                                        }
                                        else
                                        {
                                            // An Update is applied as two calls: remove the
                                            // previously assigned format through an Href built
                                            // from folder key, controller key and old format key,
                                            // then add the new format.
                                            if (changeTracker.ChangeType == ChangeType.Update)
                                            {
                                                var item = new ControllerCardFormatInfo
                                                {
                                                    Href = "/api/f/" + Folder.Key + "/controllers/" + Item.Key + "/cardformats/" + ((CardFormatInfo)association.PreviousItem).Key,
                                                    CardFormatInfo = (CardFormatInfo)association.PreviousItem
                                                };
                                                await GlobalContext.Client.RemoveCardFormatFromControllerAsync(item);
                                                await GlobalContext.Client.AddCardFormatToControllerAsync(Item, (CardFormatInfo)association.Item);
                                            }
                                            else if (changeTracker.ChangeType == ChangeType.Delete)
                                            {
                                                var item = new ControllerCardFormatInfo
                                                {
                                                    Href = "/api/f/" + Folder.Key + "/controllers/" + Item.Key + "/cardformats/" + ((CardFormatInfo)association.Item).Key,
                                                    CardFormatInfo = (CardFormatInfo)association.Item
                                                };
                                                await GlobalContext.Client.RemoveCardFormatFromControllerAsync(item);
                                            }

                                        }
                                    }

                                    // Cleared so a later update on the same row compares against
                                    // the format that is now saved.
                                    association.PreviousItem = null;
                                }
                            }

                            ChangeTrackers.Remove(changeTracker);
                        }
                        // Tells other windows in the folder that this controller changed, and
                        // carries its possibly new name.
                        Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(ControllerInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
                        ChangeTrackers.Clear();
                        IsDirty = false;
                    }
                }
            }
            catch (FailedOutcomeException ex)
            {
                // Outcome failures reported by the API go through DisplayError; any other
                // exception is shown in a message box. In both cases the remaining state is kept,
                // so the user can save again.
                GlobalContext.DisplayError(nameof(IstarControllerViewModel), "Save", ex);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IstarControllerViewModel), nameof(Saving)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        public override void Delete(Action action)
        {
            // base.Delete is given this action in place of the one passed in. The server delete
            // runs first; the warning, the RefreshRequired broadcast and Close only follow if it
            // succeeds.
            action = new Action(async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteControllerAsync(Item);
                    DXMessageBox.Show($"{Properties.Resources.All_hardware_windows_associated_with_this_controller_will_now_close}", Properties.Resources.Controller_Deleted, MessageBoxButton.OK, MessageBoxImage.Warning);
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(ControllerInfo), ItemKey = Item.Key, Action = nameof(Delete) });
                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IstarControllerViewModel), nameof(Delete)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            });
            base.Delete(action);
        }

        public void AddReader()
        {

            // A null Key marks a new document. The factory creates a blank reader that is already
            // tied to this folder and controller.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => await IstarReaderViewModel.Create(Folder, Item, new iStarReaderInfo(), IstarReaderViewModel.Tab.Default)
            });
          
        }


        /// <summary>
        /// Allow the user to clear and reload all cards onto the iStar
        /// </summary>
        /// <returns></returns>
        public async Task ClearAndReloadCards()
        {
            try
            {
                // Commands are not sent to the controller directly. An event in the
                // "com.lanmerel.ac.commands" namespace is published on the folder and linked to
                // the controller. The nickname selects the command, and the detail names the
                // controller by name and key.
                await GlobalContext.Client.PublishEventAsync(
                                                            folder: Folder,
                                                            apiKey: "com.lanmerel.ac.commands",
                                                            eventTypeMoniker: new MonikerItem()
                                                            {
                                                                Namespace = "com.lanmerel.ac.commands",
                                                                Nickname = "clearAndReload"
                                                            },
                                                            occuredOn: DateTime.UtcNow,
                                                            data: new
                                                            {
                                                                tag = Item.CommonName,
                                                                parent = Item.Key,
                                                            },
                                                            linkedObjects: new[] { Item.AsObjectLink("Controller") });
            }
            catch (Exception ex)
            {
                // Errors are shown here and not rethrown, so callers' awaits always complete
                // normally.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IstarControllerViewModel), nameof(ClearAndReloadCards)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        
        /// <summary>
        /// Reboot the controller
        /// </summary>
        /// <returns></returns>
        public async Task RebootController()
        {
            try
            {
                // Same event shape as ClearAndReloadCards; only the "reboot" nickname differs.
                await GlobalContext.Client.PublishEventAsync(folder: Folder,
                                                            apiKey: "com.lanmerel.ac.commands",
                                                            eventTypeMoniker: new MonikerItem()
                                                            {
                                                                Namespace = "com.lanmerel.ac.commands",
                                                                Nickname = "reboot"
                                                            },
                                                            occuredOn: DateTime.UtcNow,
                                                            data: new
                                                            {
                                                                tag = Item.CommonName,
                                                                parent = Item.Key,
                                                            },
                                                            linkedObjects: new[] { Item.AsObjectLink("Controller") });
            }
            catch (Exception ex)
            {
                // As with the other commands, a failed publish is reported and swallowed.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IstarControllerViewModel), nameof(RebootController)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Request controller to pull hardware database
        /// </summary>
        /// <returns></returns>
        public async Task PushControllerDatabase()
        {
            try
            {
                // Same published-event form, with the "downloadDB" nickname selecting the command.
                await GlobalContext.Client.PublishEventAsync(
                                                            folder: Folder,
                                                            apiKey: "com.lanmerel.ac.commands",
                                                            eventTypeMoniker: new MonikerItem()
                                                            {
                                                                Namespace = "com.lanmerel.ac.commands",
                                                                Nickname = "downloadDB"
                                                            },
                                                            occuredOn: DateTime.UtcNow,
                                                            data: new
                                                            {
                                                                tag = Item.CommonName,
                                                                parent = Item.Key,
                                                            },
                                                            linkedObjects: new[] { Item.AsObjectLink("Controller") });
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IstarControllerViewModel), nameof(PushControllerDatabase)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Sets flag to show update modal
        /// </summary>
        /// <returns></returns>
        public void UpdateFirmware()
        {
            // Only sets the flag; OnPropertyChanged keeps IsUpdating changes from the base
            // handler. Initialize also seeds it from Item.Status.
            IsUpdating = true;
        }

        /// <summary>
        /// The getters of these four depend on Item.Key, which changes without raising their names,
        /// so they must be raised by hand.
        /// </summary>
        private void RefreshProperties()
        {
            base.RaisePropertyChanged(() => IsControllerAdded);
            base.RaisePropertyChanged(() => HasAvailableReaderAddress);
            base.RaisePropertyChanged(() => HasAvailableInputAddress);
            base.RaisePropertyChanged(() => HasAvailableOutputAddress);
        }
        #region Validation

        /// <summary>
        /// Raising CommonName and MacAddress here makes the binding query GetErrors again, so
        /// errors appear, or clear, when submission state changes.
        /// </summary>
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                base.RaisePropertyChanged(() => IsSubmitting);
                base.RaisePropertyChanged(() => CommonName);
                base.RaisePropertyChanged(() => MacAddress);
            }
        }

        private bool isSubmitting = false;

        /// <summary>
        /// A null propertyName asks for all errors; only the first failing check is returned.
        /// Example: submitting with an empty CommonName returns just the display-name message, even
        /// if the MAC check would also fail.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName is null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting &&
                    string.IsNullOrEmpty(CommonName))
                {
                    return new[] { Properties.Resources.Please_enter_a_display_name };
                }
            }


            if (propertyName is null || propertyName == nameof(MacAddress))
            {
                if (IsSubmitting &&
                    !string.IsNullOrEmpty(MacAddress)
                    && !IsMacAddressAvailable)
                {
                    return new[] { Properties.Resources.Mac_address_is_not_available };
                }
            }

            // Null means no errors; HasErrors depends on this rather than on an empty sequence.
            return null;
        }

        /// <summary>
        /// Runs the full check on every read, so its value follows IsSubmitting, CommonName,
        /// MacAddress and IsMacAddressAvailable.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion
    }
}
