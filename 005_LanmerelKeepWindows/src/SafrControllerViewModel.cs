/*
 * Backs the editing document for one Safr controller record, which it wraps as a
 * SafrControllerInfo, and writes changes back through GlobalContext.Client. Create builds a
 * DevExpress proxy and sets folder, caption and type; the async Initialize then loads the item,
 * its linked reader and the folder's card formats in parallel and clears IsDirty. Saving checks
 * the MAC address with the server, turns on submit-mode validation, adds or updates the
 * controller, and pushes its name and tags to the linked reader. It then writes custom-form
 * metadata and the card-format link and broadcasts RefreshRequired messages. CopySettings copies
 * chosen settings to other controllers that share a tag, and the handler in the constructor
 * reloads this document when such messages arrive.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Validation goes through INotifyDataErrorInfo: GetErrors holds every rule, and IsSubmitting
    /// decides which rules are active yet.
    /// </summary>
    public class SafrControllerViewModel : DocumentViewModel<SafrControllerInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backing field of IsSubmitting. It starts false, so the display-name and MAC address
        /// rules stay silent until the first save attempt.
        /// </summary>
        private bool isSubmitting;

        #region Constructor
        /// <summary>
        /// A null item is passed on to the base constructor unchanged. Create always supplies an
        /// item, either a new instance of the requested type or an existing controller.
        /// </summary>
        public SafrControllerViewModel(SafrControllerInfo item = null) : base(item)
        {
            // The handler is async void in effect, so the reloads below run after the message is
            // sent and are not awaited by the sender. A card-format refresh only reloads the
            // format list. A "Settings Copy" refresh reloads the whole document, but only once it
            // is initialized.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.ForType == typeof(CardFormatInfo))
                {
                    // The dirty flag is captured before the reload. LoadCardFormats assigns
                    // CardFormats and CardFormat, and if the document was clean beforehand it is
                    // made clean again afterwards.
                    var alreadyDirty = this.IsDirty;
                    await LoadCardFormats();

                    // LoadCardFormats may keep the same CardFormat reference, so the change is
                    // raised explicitly to rebind the selector to the new list instance.
                    RaisePropertyChanged(() => CardFormat);
                    if (alreadyDirty == false) this.IsDirty = false;
                }
                else if (x.Action == "Settings Copy" && this.IsInitialized)
                {
                    // If the user had unsaved edits when another document copied settings onto
                    // this controller, the edits are saved straight after the reload instead of
                    // being dropped. A clean document just stays clean.
                    var alreadyDirty = this.IsDirty;
                    await LoadItem();
                    await Initialize();

                    if (alreadyDirty == false) this.IsDirty = false;
                    else Save();
                }
            });
        }
        #endregion

        #region Properties
        /// <summary>
        /// Time-zone choices come from the application-wide GlobalContext table rather than from
        /// the item.
        /// </summary>
        public virtual Dictionary<string, string> TimeZones { get; set; } = GlobalContext.GlobalTimeZones;
        public virtual IEnumerable<CustomFormItemViewModel> CustomFormItems { get; set; } = new List<CustomFormItemViewModel>();
        /// <summary>
        /// Set once by Initialize(folder, type) from the controller's runtime type.
        /// </summary>
        private Type Type { get; set; }
        public string TypeName => GetTypeName(this.Type);
        /// <summary>
        /// The reader whose "Controller" link points at this controller, or null. SyncNameAndTags
        /// only works when it is set.
        /// </summary>
        public SafrReaderInfo Reader { get; set; }
        public virtual ObservableCollection<CardFormatInfo> CardFormats { get; set; } = new ObservableCollection<CardFormatInfo>();
        public virtual ObservableCollection<AssociationViewModel> AssignedCardFormats { get; set; } = new ObservableCollection<AssociationViewModel>();
        /// <summary>
        /// Filled by ValidateMacAddress from the server. Saving resets it to true first, so an
        /// earlier "not available" answer cannot linger after the address changes.
        /// </summary>
        private bool IsMacAddressAvailable { get; set; } = true;
        /// <summary>
        /// These properties read and write the wrapped Item through the base GetItemProperty and
        /// SetItemProperty helpers, not through fields of this class.
        /// </summary>
        public DateTime? LastUpdatedOn { get => GetItemProperty(() => LastUpdatedOn); set => SetItemProperty(() => LastUpdatedOn, value); }
        /// <summary>
        /// The stored time is converted to local time for display. If no ping has been recorded,
        /// the result stays null.
        /// </summary>
        public DateTime? LastPing => GetItemProperty(() => LastPing)?.ToLocalTime();
        public string MacAddress { get => GetItemProperty(() => MacAddress); set => SetItemProperty(() => MacAddress, value); }
        /// <summary>
        /// The getter always reports FaceMatch, and the setter stores FaceMatch whatever value it
        /// is given. Initialize also forces this mode onto the item.
        /// </summary>
        public SafrMonitoringMode MonitoringMode { get => SafrMonitoringMode.FaceMatch; set => SetItemProperty(() => MonitoringMode, value = SafrMonitoringMode.FaceMatch); }
        public SafrAccessMode AccessMode { get => GetItemProperty(() => AccessMode); set => SetItemProperty(() => AccessMode, value); }
        public SafrConfidenceLevel FaceMatchConfidenceRequired { get => GetItemProperty(() => FaceMatchConfidenceRequired); set => SetItemProperty(() => FaceMatchConfidenceRequired, value); }
        public SafrSpoofingProtectionLevel SpoofingProtectionLevel { get => GetItemProperty(() => SpoofingProtectionLevel); set => SetItemProperty(() => SpoofingProtectionLevel, value); }
        public int WaitTimeGrantMilliseconds { get => GetItemProperty(() => WaitTimeGrantMilliseconds); set => SetItemProperty(() => WaitTimeGrantMilliseconds, value); }
        public int WaitTimeDenyMilliseconds { get => GetItemProperty(() => WaitTimeDenyMilliseconds); set => SetItemProperty(() => WaitTimeDenyMilliseconds, value); }
        public int WaitTimeSecondFactorMilliseconds { get => GetItemProperty(() => WaitTimeSecondFactorMilliseconds); set => SetItemProperty(() => WaitTimeSecondFactorMilliseconds, value); }
        public int SoundVolume { get => GetItemProperty(() => SoundVolume); set => SetItemProperty(() => SoundVolume, value); }
        public string TimeZone { get => GetItemProperty(() => TimeZone); set => SetItemProperty(() => TimeZone, value); }
        public string Version { get => GetItemProperty(() => Version); set => SetItemProperty(() => Version, value); }
        public bool IsDisabled { get => GetItemProperty(() => IsDisabled); set => SetItemProperty(() => IsDisabled, value); }
        public SafrBacklightCompensationLevel BacklightCompensationLevel { get => GetItemProperty(() => BacklightCompensationLevel); set => SetItemProperty(() => BacklightCompensationLevel, value); }
        public SafrAutoOnOff CameraWhiteLight { get => GetItemProperty(() => CameraWhiteLight); set => SetItemProperty(() => CameraWhiteLight, value); }
        public SafrAutoOnOff CameraIRLight { get => GetItemProperty(() => CameraIRLight); set => SetItemProperty(() => CameraIRLight, value); }
        public int DisplayBrightness { get => GetItemProperty(() => DisplayBrightness); set => SetItemProperty(() => DisplayBrightness, value); }
        public SafrAutoOnOff DisplayMode { get => GetItemProperty(() => DisplayMode); set => SetItemProperty(() => DisplayMode, value); }
        public SafrFaceActivationDistance FaceActivationDistance { get => GetItemProperty(() => FaceActivationDistance); set => SetItemProperty(() => FaceActivationDistance, value); }
        public bool WiegandControllerOutputEnabled { get => GetItemProperty(() => WiegandControllerOutputEnabled); set => SetItemProperty(() => WiegandControllerOutputEnabled, value); }
        public bool WiegandReaderInputEnabled { get => GetItemProperty(() => WiegandReaderInputEnabled); set => SetItemProperty(() => WiegandReaderInputEnabled, value); }
        public bool DoorStrikeRelayEnabled { get => GetItemProperty(() => DoorStrikeRelayEnabled); set => SetItemProperty(() => DoorStrikeRelayEnabled, value); }
        public int DoorStrikeRelayDurationMilliseconds { get => GetItemProperty(() => DoorStrikeRelayDurationMilliseconds); set => SetItemProperty(() => DoorStrikeRelayDurationMilliseconds, value); }
        public SafrKeypadLayout KeypadLayout { get => GetItemProperty(() => KeypadLayout); set => SetItemProperty(() => KeypadLayout, value); }
        /// <summary>
        /// Pack URI of the 16-pixel glyph that Initialize loads as the caption image.
        /// </summary>
        public string ControlerGlyphPath => @"pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/controller.png";
        /// <summary>
        /// Becomes true once the server has assigned a key. Saving raises it after the first add,
        /// because the value depends on Item and not on a notifying property.
        /// </summary>
        public virtual bool IsControllerAdded => Item.Key != null;
        public virtual bool HasCustomForm { get; set; }
        /// <summary>
        /// Set by CopySettings to the Safr controllers that share at least one tag with this one,
        /// ordered by display name.
        /// </summary>
        private IEnumerable<SafrControllerInfo> taggedReaders { get; set; } = new ObservableCollection<SafrControllerInfo>();
        /// <summary>
        /// Set from outside when a custom form field changes. CanSave treats it as a pending
        /// change, and Saving clears it after writing the metadata.
        /// </summary>
        public virtual bool IsCustomFormDirty { get; set; } = false;
        /// <summary>
        /// The selected card format. On save, a non-null value is assigned as the "CardFormat"
        /// link, and null removes any existing link.
        /// </summary>
        public virtual CardFormatInfo CardFormat { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// An empty MAC address is not sent to the server; instead the controller is marked
        /// disabled. A non-empty address is checked together with this controller's Key, and the
        /// answer is what the "not available" rule in GetErrors reads.
        /// </summary>
        private async Task ValidateMacAddress()
        {
            if (!string.IsNullOrEmpty(MacAddress))
                IsMacAddressAvailable = (await GlobalContext.Client.ValidateMacAddress(MacAddress, Key)).IsAvailable;
            else
                IsDisabled = true;
        }

        /// <summary>
        /// Every property change on the proxy passes through here: wait-time edits trigger
        /// GetErrors, most changes reach the base handler, and CommonName edits retitle the tab.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == this.PropertyName(() => WaitTimeGrantMilliseconds)
                || e.PropertyName == this.PropertyName(() => WaitTimeDenyMilliseconds)
                || e.PropertyName == this.PropertyName(() => WaitTimeSecondFactorMilliseconds))
                GetErrors(e.PropertyName);

            // Changes to these lists, the firmware Version and the custom-form state are kept from
            // the base handler. Custom-form edits are tracked separately through
            // IsCustomFormDirty.
            if (e.PropertyName != this.PropertyName(() => AssignedCardFormats) &&
                e.PropertyName != this.PropertyName(() => CardFormats) &&
                e.PropertyName != this.PropertyName(() => Version) &&
                e.PropertyName != this.PropertyName(() => CustomFormItems) &&
                e.PropertyName != this.PropertyName(() => HasCustomForm) &&
                e.PropertyName != this.PropertyName(() => IsCustomFormDirty))
                base.OnPropertyChanged(sender, e);

            // A blank or whitespace-only name falls back to the localized "new controller"
            // caption.
            if (e.PropertyName == this.PropertyName(() => CommonName))
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Resources.New_Controller;
        }

        /// <summary>
        /// The runtime type must derive from SafrControllerInfo and have a parameterless
        /// constructor; otherwise Activator or the cast throws. The returned task is already
        /// completed.
        /// </summary>
        public static Task<SafrControllerViewModel> Create(FolderInfo folder, Type controllerType)
        {
            // ViewModelSource.Create builds the DevExpress POCO proxy, which is what makes the
            // virtual properties raise change notifications.
            var model = ViewModelSource.Create(() => new SafrControllerViewModel((SafrControllerInfo)Activator.CreateInstance(controllerType)));
            model.Initialize(folder, controllerType);
            return Task.FromResult(model);
        }

        /// <summary>
        /// Wraps an existing controller. Its runtime type, not the declared type, is recorded for
        /// TypeName.
        /// </summary>
        public static Task<SafrControllerViewModel> Create(FolderInfo folder, SafrControllerInfo controller)
        {
            var model = ViewModelSource.Create(() => new SafrControllerViewModel(controller));
            model.Initialize(folder, controller.GetType());
            return Task.FromResult(model);
        }

        /// <summary>
        /// Folder is set here and read later by LoadCardFormats, Saving, CopySettings and Delete,
        /// so this must run before any of them.
        /// </summary>
        private void Initialize(FolderInfo folder, Type type)
        {
            // A null name gives the "new controller" caption. An empty name, unlike in
            // OnPropertyChanged, is kept as it is.
            this.Caption = this.CommonName ?? Resources.New_Controller;
            this.CaptionImage = new BitmapImage(new Uri(this.ControlerGlyphPath));
            this.Folder = folder;
            this.Type = type;
        }

        /// <summary>
        /// Any failure during loading is shown to the user and the document is closed, so a
        /// half-loaded controller is never left open for editing.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                // A controller without a key has not been saved yet, so the user sees the
                // informational notice first.
                if (string.IsNullOrEmpty(Key))
                    DXMessageBox.Show(Resources.New_Safr_Controller_Info ?? "", Resources.Notification, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);

                // Only FaceMatch is supported. A stored controller in another mode is corrected on
                // the server right away, while a new one is just corrected locally and sent on its
                // first save.
                if (Item.MonitoringMode != SafrMonitoringMode.FaceMatch)
                {
                    Item.MonitoringMode = SafrMonitoringMode.FaceMatch;
                    if (!string.IsNullOrEmpty(Key))
                        await GlobalContext.Client.UpdateControllerAsync(Item);
                }

                // The three loads run concurrently. LoadReader and LoadCardFormats read Key and
                // Item.ObjectLinks, so they see the item as it was before LoadItem replaces it.
                await Task.WhenAll(new[] { LoadItem(), LoadReader(), LoadCardFormats() });

                // Custom form fields are filled from the item's data. IsDirty is cleared after
                // this so that filling the form does not count as an edit.
                GlobalContext.SetCustomFormData(Item, CustomFormItems);
                this.IsDirty = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(SafrControllerViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        /// <summary>
        /// Looks up the reader that links to this controller through the "Controller" relation.
        /// SingleOrDefault gives null when there is none and throws when there are several.
        /// </summary>
        private async Task LoadReader()
        {
            try
            {
                // New controllers and controllers without any object links skip the lookup, which
                // leaves Reader null.
                if (Item != null && !string.IsNullOrEmpty(Key) && Item.ObjectLinks != null)
                {
                    Reader = (await GlobalContext.Client.GetReferencingObjectsAsync<SafrReaderInfo>(Item, "Controller")).SingleOrDefault();
                }
            }
            catch (Exception ex)
            {
                // A 404 from the server means no reader exists, and that is treated as no reader
                // rather than as an error.
                if (ex is FailedOutcomeException && ((FailedOutcomeException)ex).HttpStatus == System.Net.HttpStatusCode.NotFound) return;
                // During first load, errors are rethrown so that Initialize can show them and
                // close the document. After that they are only passed to HandleException.
                if (this.IsInitialized == false) throw ex;
                GlobalContext.HandleException(ex, nameof(SafrControllerViewModel), nameof(LoadReader));
            }
        }

        /// <summary>
        /// The folder's card formats are always reloaded. The selection is then taken from the
        /// item's first "CardFormat" link, matched by key.
        /// </summary>
        private async Task LoadCardFormats()
        {
            try
            {
                var cardFormats = await GlobalContext.Client.GetCardFormatsAsync(Folder);
                CardFormats = new ObservableCollection<CardFormatInfo>(cardFormats);

                #region Load Assigned card formats
                if (Item != null && !string.IsNullOrEmpty(Key) && Item.ObjectLinks != null)
                {
                    // SingleOrDefault throws if the item carries two "CardFormat" links. If the
                    // linked key is not in the loaded list, CardFormat becomes null.
                    var objectLinks = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "CardFormat");
                    if (objectLinks != null)
                    {
                        CardFormat = CardFormats.SingleOrDefault(x => x.Key == objectLinks.LinkedObjectKey);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Same rule as in LoadReader: errors propagate before initialization and are only
                // handled afterwards.
                if (this.IsInitialized == false) throw ex;
                GlobalContext.HandleException(ex, nameof(SafrControllerViewModel), nameof(LoadCardFormats));
            }

        }

        /// <summary>
        /// Mirrors this controller's display name and tags onto the linked reader, one server call
        /// per change. The folder is refreshed only when the name changed, because tag edits send
        /// no message.
        /// </summary>
        public async Task SyncNameAndTags()
        {
            try
            {
                var nameChange = false;
                if (this.Reader != null)
                {
                    var reader = this.Reader;
                    if (reader.CommonName != this.CommonName)
                    {
                        nameChange = true;
                        await GlobalContext.Client.SetCommonName(reader, this.CommonName);
                    }

                    // A controller with no tags clears every tag on the reader. A controller with
                    // an empty but non-null tag list skips both branches, so the reader's tags are
                    // left as they are.
                    if (this.Tags == null && reader.Tags?.Length >= 1)
                    {
                        foreach (var tag in reader.Tags.OfType<string>())
                        {
                            await GlobalContext.Client.RemoveTagAsync(reader, tag);
                        }
                    }
                    else if (this.Tags != null && this.Tags.Count() > 0)
                    {
                        if (reader.Tags?.OfType<string>().ToList() != this.Tags.Select(x => (string)x).ToList())
                        {
                            // The reader is brought in line in two passes. First it gains the
                            // controller tags it lacks, then it loses the tags the controller does
                            // not have. For example, controller {a, b} and reader {b, c} gives
                            // AddTag a, then RemoveTag c.
                            foreach (var tag in this.Tags)
                            {
                                if (reader.Tags == null || !reader.Tags.OfType<string>().Contains(tag.ToString()))
                                    await GlobalContext.Client.AddTagAsync(reader, tag.ToString());
                            }

                            // This loop runs over the reader's tag list as loaded before the adds,
                            // so tags added in the first pass are not checked again.
                            foreach (var tag in reader.Tags?.OfType<string>() ?? Enumerable.Empty<string>())
                            {
                                if (!this.Tags.OfType<string>().Contains(tag)) await GlobalContext.Client.RemoveTagAsync(reader, tag);
                            }
                        }
                    }
                }

                // The "SafrNameChange" refresh tells controller lists in this folder to pick up
                // the new name.
                if (nameChange) Messenger.Default.Send(
                    new RefreshRequired
                    {
                        FolderKey = this.Folder.Key,
                        ForType = typeof(ControllerInfo),
                        ItemKey = this.Key,
                        Action = "SafrNameChange"
                    });
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(SafrControllerViewModel), nameof(SyncNameAndTags));
            }
        }

        /// <summary>
        /// Key null means the controller is not saved yet, so create permission applies; a saved
        /// controller needs update permission instead.
        /// </summary>
        public override bool CanSave()
        {
            // Save is enabled for any edit, pending tracker or custom form change, when no save or
            // delete is running and the user holds the permission.
            return (this.IsDirty || this.ChangeTrackers.Any() || this.IsCustomFormDirty) && (!this.IsSaving && !this.IsDeleting && ((Key == null && GlobalContext.HasCreatePermission("Controller")) || Key != null && GlobalContext.HasUpdatePermission("Controller")));
        }

        /// <summary>
        /// Save-and-close follows the same rules as Save.
        /// </summary>
        public override bool CanSaveClose()
        {
            return CanSave();
        }

        /// <summary>
        /// Steps run in a fixed order: server MAC check, submit-mode validation, add or update,
        /// reader sync, custom-form metadata, card-format link, and last the refresh and clean-up.
        /// Any validation error skips every write.
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                // The availability flag is reset and re-queried before validation so that the "not
                // available" rule reflects the current address.
                this.IsMacAddressAvailable = true;
                await ValidateMacAddress();

                // Setting IsSubmitting raises CommonName and MacAddress, so the bound fields show
                // their submit-only errors. HasErrors then evaluates every rule through
                // GetErrors(null).
                IsSubmitting = true;
                if (!this.HasErrors)
                {
                    if (this.IsDirty)
                    {
                        // No Href means the controller does not exist on the server yet. The
                        // returned controller replaces Item, so later steps get its new Key and
                        // links.
                        if (string.IsNullOrEmpty(this.Href))
                        {
                            var result = await GlobalContext.Client.AddControllerAsync(Folder, Item);
                            this.Item = (SafrControllerInfo)result;
                            RaisePropertyChanged(() => IsControllerAdded);

                            // Adding a controller asks the instance view to reload its license
                            // information.
                            Messenger.Default.Send(new RefreshRequired
                            {
                                FolderKey = Folder.Key,
                                ForType = typeof(InstanceInfo),
                                Action = "ReloadLicense",
                            });

                        }
                        else
                        {
                            await GlobalContext.Client.UpdateControllerAsync(Item);
                        }

                        await SyncNameAndTags();
                    }

                    // Custom data is written only for items that already have a key. Running this
                    // after the add means a brand-new controller gets its metadata in the same
                    // save.
                    if (this.IsCustomFormDirty && Item != null && Item.Key != null && this.CustomFormItems != null)
                    {
                        await LoadItem(); //ChangeTrackers need new href to save

                        foreach (var customFormItem in this.CustomFormItems)
                        {
                            if (customFormItem.CustomData is not null && customFormItem.CustomData.Count() > 0)
                            {
                                // A metadata entry is written when the item has none, or when no
                                // entry matches both the application name and the string form of
                                // the custom data.
                                if (Item.Metadata == null || (Item.Metadata != null && !Item.Metadata.Any(x => x.Application == customFormItem.ApplicationName.ToString() && x.Values == customFormItem.CustomData.ToString())))
                                {
                                    await GlobalContext.Client.SetMetadataAsync(Item, customFormItem.ApplicationName, customFormItem.CustomData, customFormItem.Item.ShouldPublishUpdateEvents);
                                }
                            }
                        }

                        this.IsCustomFormDirty = false;
                    }

                    // Association Assignments
                    if (this.Item.Key != null)
                    {
                        // The key of the first existing "CardFormat" link, or null. It is read
                        // from Item, which may just have been reloaded above.
                        var cardOld = this.Item.ObjectLinks?.Select(z => (z.Relation, z.LinkedObjectKey)).Where(x => x.Item1 == "CardFormat").Select(y => y.Item2)?.FirstOrDefault();
                        // Whenever a card format is selected it is assigned, whether or not it
                        // differs from cardOld. When the selection is cleared but a link existed,
                        // the old format is looked up in CardFormats and unlinked.
                        if (this.CardFormat != null && cardOld != null && cardOld != CardFormat.Key)
                        {
                            await GlobalContext.Client.AssignConnectedObjectAsync(this.Item, this.CardFormat, "CardFormat", true);
                        }
                        else if (this.CardFormat != null)
                        {
                            await GlobalContext.Client.AssignConnectedObjectAsync(this.Item, this.CardFormat, "CardFormat", true);
                        }
                        else if (this.CardFormat == null && cardOld != null)
                        {
                            //removed
                            var cardOldObject = this.CardFormats.SingleOrDefault(x => x.Key == cardOld);
                            await GlobalContext.Client.RemoveConnectedObjectAsync(this.Item, cardOldObject, "CardFormat");
                        }

                        // Open controller lists in the folder refresh this entry with its saved
                        // name.
                        Messenger.Default.Send(
                        new RefreshRequired
                        {
                            FolderKey = this.Folder.Key,
                            ForType = typeof(ControllerInfo),
                            ItemKey = this.Item.Key,
                            CommonName = this.Item.CommonName,
                        });

                        // Pending change trackers and the dirty flag are cleared only when the
                        // item has a key, so a failed first add leaves the document dirty.
                        ChangeTrackers.Clear();
                        this.IsDirty = false;
                    }
                }
            }
            catch (FailedOutcomeException ex)
            {
                // Server-reported failures go to DisplayError. Any other exception below is shown
                // in a message box, and in both cases the document stays open and dirty.
                GlobalContext.DisplayError(nameof(SafrControllerViewModel), nameof(Save), ex);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(SafrControllerViewModel), nameof(Saving)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }
        /// <summary>
        /// Copies the settings the user picks from this controller to other Safr controllers in the
        /// folder that share at least one tag with it. The user first picks targets and settings in
        /// a dialog. Each target is then saved separately, and the run ends with a "Settings Copy"
        /// broadcast.
        /// </summary>
        public async Task CopySettings()
        {
            try
            {
                // Both a saved key and at least one tag are needed. Otherwise the "no tagged
                // reader" message is shown and nothing is fetched.
                if (this.Item.Tags?.Length >= 1 && this.Key != null)
                {
                    if (GlobalContext.HasCreatePermission("Controller") || GlobalContext.HasUpdatePermission("Controller"))
                    {
                        var controllers = await GlobalContext.Client.GetControllersAsync(Folder);

                        // For example, if this controller is tagged {lobby}, controllers A
                        // {lobby}, B {lobby, east} and C {east} give A and B, plus this controller
                        // itself when it is in the list.
                        taggedReaders = (from item in controllers.OfType<SafrControllerInfo>()
                                         where item.Tags != null && (from x in item.Tags.ToList()
                                                select x).Intersect
                                                (from x in this.Item.Tags.ToList()
                                                 select x).Any()
                                         select item).ToList().OrderBy(p => p.CommonName);

                        if (taggedReaders != null && taggedReaders.Any())
                        {
                            // More than one match is needed because this controller matches its
                            // own tags. Its own entry is then removed from the dialog's
                            // candidates.
                            if (taggedReaders.Count() > 1)
                            {
                                var copyToAssociationSource = new ObservableCollection<AssociationViewModel>(taggedReaders.Where(y => y.Key != this.Item.Key).Select(x => new AssociationViewModel(x, true)));
                                var copyToAssociationTarget = new ObservableCollection<AssociationViewModel>();

                                // The dialog lists the localized setting names in alphabetical
                                // order. SynchronizeSettings later matches the selected names
                                // against the same resources.
                                var settings = new ObservableCollection<string>(new[] { Resources.Card_Format, Resources.Time_Zone, Resources.Access_Mode, Resources.Confidence_level, Resources.Spoofing_Protection_level, Resources.BackLight_Compensation_Level, Resources.Camera_White_Light, Resources.Camera_IR_Light, Resources.Display_Mode, Resources.Face_Activation_Distance, Resources.Keypad_Layout, Resources.Grant_Wait_Time, Resources.Deny_Wait_Time, Resources.Second_Factor_Wait_Time, Resources.Sound_Volume, Resources.Display_Brightness, Resources.Enabled_Wiegand_Reader_Input, Resources.Enabled_Wiegand_Controller_Output, Resources.Enabled_Door_Strike_Relay }.Select(x => x).OrderBy(y => y));
                                var selectedSettings = new ObservableCollection<string>();

                                var message = Resources.Copy_Settings_Message_Safr;

                                var synchronizeOptionsAssociationViewModel = CopySettingsViewModel.ShowDialog(copyToAssociationSource, copyToAssociationTarget, settings, selectedSettings, message);

                                if (synchronizeOptionsAssociationViewModel.ButtonResult == PromptButtons.Ok)
                                {
                                    // Controllers are fetched again after the dialog closes so
                                    // that each update starts from the server's current state and
                                    // not from the copy taken before the dialog.
                                    controllers = await GlobalContext.Client.GetControllersAsync(Folder);

                                    taggedReaders = (from item in controllers.OfType<SafrControllerInfo>()
                                                     where item.Tags != null && (from x in item.Tags.ToList()
                                                            select x).Intersect
                                                            (from x in this.Item.Tags.ToList()
                                                             select x).Any()
                                                     select item).ToList().OrderBy(p => p.CommonName);

                                    var selectedItems = synchronizeOptionsAssociationViewModel.Items.Where(x => x.IsSelected).ToList();
                                    var selectedSetting = synchronizeOptionsAssociationViewModel.Settings.Where(x => x.IsSelected).Select(y => y.CommonName).ToList();

                                    // IsSaving is set for the batch, which disables Save through
                                    // CanSave. It is cleared on every exit from this block, and in
                                    // the outer catch.
                                    if (selectedItems.Count() > 0 && selectedSetting.Count() > 0)
                                    {
                                        IsSaving = true;
                                        foreach (var batchAssignmentItem in selectedItems)
                                        {
                                            // Targets are matched by key against the refreshed
                                            // list. A target that no longer shares a tag is not
                                            // found and is skipped without any message.
                                            var controller = taggedReaders.Where(x => x.Key == batchAssignmentItem.Key).FirstOrDefault();
                                            try
                                            {
                                                if (controller != null)
                                                {
                                                    foreach (var setting in selectedSetting)
                                                    {
                                                        // A failing setting is handled and the loop moves on
                                                        // to the next one, so one bad setting does not stop
                                                        // the others from being copied.
                                                        try
                                                        {
                                                            await SynchronizeSettings(setting, controller);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            GlobalContext.HandleException(ex, nameof(SafrControllerViewModel), nameof(SynchronizeSettings));
                                                        }
                                                    }

                                                    // All copied plain settings go to the server in one
                                                    // update per target controller. Card formats were
                                                    // already linked inside SynchronizeSettings.
                                                    await GlobalContext.Client.UpdateControllerAsync(controller);
                                                }
                                            }
                                            catch (FailedOutcomeException ex)
                                            {
                                                GlobalContext.DisplayError(nameof(SafrControllerViewModel), nameof(Saving), ex);
                                            }
                                        }

                                        // The "Settings Copy" action is what the handler
                                        // registered in the constructor reacts to, and it reloads
                                        // the controller documents that are already initialized.
                                        Messenger.Default.Send(
                                            new RefreshRequired
                                            {
                                                FolderKey = this.Folder.Key,
                                                ForType = typeof(ControllerInfo),
                                                ItemKey = this.Item.Key,
                                                CommonName = this.Item.CommonName,
                                                Action = "Settings Copy"
                                            });

                                        DXMessageBox.Show(Resources.Copy_Settings_Complete, Resources.Completed, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);

                                        this.IsDirty = false;
                                        IsSaving = false;
                                    }
                                    else
                                    {
                                        DXMessageBox.Show(Resources.Copy_Setting_Error, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                                        IsSaving = false;
                                    }
                                }
                            }
                            else
                            {
                                // Reset Is dirty value (remove from change if no association change found)
                                var prompt = this.IsDirty;
                                // Raises a change for the tagged list, then restores IsDirty if
                                // the document was clean beforehand, so showing this message does
                                // not mark the document as edited.
                                this.RaisePropertyChanged(() => taggedReaders);
                                if (prompt == false) this.IsDirty = false;

                                DXMessageBox.Show(Resources.Copy_Setting_no_reader_tagged_Safr, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                            }
                        }
                    }
                }
                else
                {
                    DXMessageBox.Show(Resources.Copy_Setting_no_reader_tagged, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(SafrControllerViewModel), nameof(CopySettings)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                IsSaving = false;
            }
        }

        /// <summary>
        /// Copies one named setting from this document onto the target object; it does not save the
        /// target. The card format is the exception, because it is linked on the server at once.
        /// </summary>
        private async Task SynchronizeSettings(string setting, SafrControllerInfo controller)
        {
            // The names come from the dialog's settings list, which was built from the same
            // Resources entries, so comparing them with the strings looked up by name gives the
            // same localized text.
            var ResMgr = new ResourceManager(typeof(Resources));
            if (setting == ResMgr.GetString("Card_Format"))
            {
                // The current CardFormat is assigned to the target as its "CardFormat" link, and
                // card-format listeners are told which controller changed.
                await GlobalContext.Client.AssignConnectedObjectAsync(controller, this.CardFormat, "CardFormat", true);

                Messenger.Default.Send(
                    new RefreshRequired
                    {
                        FolderKey = this.Folder.Key,
                        ForType = typeof(CardFormatInfo),
                        ItemKey = controller.Key,
                        CommonName = controller.CommonName,
                    });
            }
            else if (setting == ResMgr.GetString("Time_Zone"))
                controller.TimeZone = this.TimeZone;
            else if (setting == ResMgr.GetString("Access_Mode"))
                controller.AccessMode = this.AccessMode;
            else if (setting == ResMgr.GetString("Confidence_level"))
                controller.FaceMatchConfidenceRequired = this.FaceMatchConfidenceRequired;
            else if (setting == ResMgr.GetString("Spoofing_Protection_level"))
                controller.SpoofingProtectionLevel = this.SpoofingProtectionLevel;
            else if (setting == ResMgr.GetString("BackLight_Compensation_Level"))
                controller.BacklightCompensationLevel = this.BacklightCompensationLevel;
            else if (setting == ResMgr.GetString("Camera_White_Light"))
                controller.CameraWhiteLight = this.CameraWhiteLight;
            else if (setting == ResMgr.GetString("Camera_IR_Light"))
                controller.CameraIRLight = this.CameraIRLight;
            else if (setting == ResMgr.GetString("Display_Mode"))
                controller.DisplayMode = this.DisplayMode;
            else if (setting == ResMgr.GetString("Face_Activation_Distance"))
                controller.FaceActivationDistance = this.FaceActivationDistance;
            else if (setting == ResMgr.GetString("Keypad_Layout"))
                controller.KeypadLayout = this.KeypadLayout;
            else if (setting == ResMgr.GetString("Grant_Wait_Time"))
                controller.WaitTimeGrantMilliseconds = this.WaitTimeGrantMilliseconds;
            else if (setting == ResMgr.GetString("Deny_Wait_Time"))
                controller.WaitTimeDenyMilliseconds = this.WaitTimeDenyMilliseconds;
            else if (setting == ResMgr.GetString("Second_Factor_Wait_Time"))
                controller.WaitTimeSecondFactorMilliseconds = this.WaitTimeSecondFactorMilliseconds;
            else if (setting == ResMgr.GetString("Sound_Volume"))
                controller.SoundVolume = this.SoundVolume;
            else if (setting == ResMgr.GetString("Display_Brightness"))
                controller.DisplayBrightness = this.DisplayBrightness;
            else if (setting == ResMgr.GetString("Enabled_Wiegand_Reader_Input"))
                controller.WiegandReaderInputEnabled = this.WiegandReaderInputEnabled;
            else if (setting == ResMgr.GetString("Enabled_Wiegand_Controller_Output"))
                controller.WiegandControllerOutputEnabled = this.WiegandControllerOutputEnabled;
            else if (setting == ResMgr.GetString("Enabled_Door_Strike_Relay"))
            {
                // The door strike relay setting carries both the enabled flag and the relay
                // duration.
                controller.DoorStrikeRelayEnabled = this.DoorStrikeRelayEnabled;
                controller.DoorStrikeRelayDurationMilliseconds = this.DoorStrikeRelayDurationMilliseconds;
            }
        }

        /// <summary>
        /// The action passed in is replaced by this document's own delete routine before it is
        /// handed to the base class.
        /// </summary>
        public override void Delete(Action action)
        {
            action = async () =>
            {
                try
                {
                    // After deleting, both the controller list and the instance view are
                    // refreshed, and only then is the document closed. On failure the error is
                    // shown and the document stays open.
                    await GlobalContext.Client.DeleteControllerAsync(this.Item);
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(ControllerInfo),
                        ItemKey = Item.Key,
                        Action = "Delete"
                    });

                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(InstanceInfo),
                        Action = "Delete",
                    });

                    this.Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(SafrControllerViewModel), nameof(Delete)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };

            base.Delete(action);
        }

        /// <summary>
        /// The label is built from the wrapped item's runtime type name with "Info" removed, then
        /// spaced by AddSpacesToSentence.
        /// </summary>
        public string GetTypeName(Type type)
        {
            var name = type.Name;
            return this.Item.GetType().Name.Replace("Info", string.Empty).AddSpacesToSentence(true);
        }
        #endregion
        /// <summary>
        /// Raising CommonName and MacAddress makes bound validation query GetErrors again for those
        /// fields, so their submit-only errors appear or disappear at once.
        /// </summary>
        public bool IsSubmitting
        {
            get
            {
                return this.isSubmitting;
            }
            set
            {
                this.isSubmitting = value;

                RaisePropertyChanged(() => this.IsSubmitting);
                RaisePropertyChanged(() => this.CommonName);
                RaisePropertyChanged(() => this.MacAddress);
            }
        }
        /// <summary>
        /// Returns at most one message, from the first rule that fails in this order: display name,
        /// MAC format, MAC availability, grant or deny wait time, second-factor wait time. A null
        /// property name checks every rule, which is how HasErrors uses it.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(this.CommonName))
            {
                if ((this.IsSubmitting) && (string.IsNullOrEmpty(this.CommonName)))
                {
                    return new[] { Resources.Please_enter_a_display_name };
                }
            }

            if (propertyName == null || propertyName == nameof(this.MacAddress)) //Showing only one error for "MacAddress"
            {
                // Expects six pairs of upper-case hex digits separated by colons.
                // "0A:1B:2C:3D:4E:5F" passes, but the lower-case or dash-separated forms of it
                // fail. An empty address is not flagged here.
                if (this.IsSubmitting && !string.IsNullOrEmpty(this.MacAddress) && !Regex.IsMatch(this.MacAddress, @"^([0-9A-F]{2}[:]){5}([0-9A-F]{2})$"))
                {
                    return new[] { Resources.The_value_entered_does_not_appear_to_be_a_valid_mac_address };
                }
                else if (this.IsSubmitting && !IsMacAddressAvailable)
                {
                    return new[] { Resources.Mac_address_is_not_available };
                }
            }
            if (propertyName == null || propertyName == this.PropertyName(() => WaitTimeGrantMilliseconds) || propertyName == this.PropertyName(() => WaitTimeDenyMilliseconds)) //Showing only one error for "Wait Time"
            {
                // This rule applies with or without IsSubmitting. A deny time of up to 3,600,000
                // ms and a grant time of up to 10,000 ms pass, so a grant time of 10,001 returns
                // the error.
                if ((this.IsSubmitting && (this.WaitTimeDenyMilliseconds >= 3600001 || this.WaitTimeGrantMilliseconds >= 10001)) || (this.WaitTimeDenyMilliseconds >= 3600001 || this.WaitTimeGrantMilliseconds >= 10001))
                {
                    return new[] { Resources.Safr_Wait_Deny_Time_Error };
                }
            }
            if (propertyName == null || propertyName == this.PropertyName(() => WaitTimeSecondFactorMilliseconds))
            {
                // The effective limit is 20,000 ms in either case. For example, 15,000 passes
                // while submitting, and 20,001 always fails.
                if (this.IsSubmitting || this.WaitTimeSecondFactorMilliseconds >= 5001)
                {
                    if (propertyName == null || propertyName == this.PropertyName(() => WaitTimeSecondFactorMilliseconds))
                    {
                        if ((this.IsSubmitting && (this.WaitTimeSecondFactorMilliseconds >= 20001)) || this.WaitTimeSecondFactorMilliseconds >= 20001)
                        {
                            return new[] { Resources.Safr_SecondFactor_Time_Error };
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Save is blocked by any rule that returns a message, including wait-time limits that are
        /// shown before any submit.
        /// </summary>
        public bool HasErrors => this.GetErrors(null) != null;

        private void RaiseErrorsChanged(string propertyName)
        {
            this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        /// <summary>
        /// The ErrorsChanged event of INotifyDataErrorInfo, which can be raised through
        /// RaiseErrorsChanged.
        /// </summary>
        public event EventHandler<System.ComponentModel.DataErrorsChangedEventArgs> ErrorsChanged;
    }
}
