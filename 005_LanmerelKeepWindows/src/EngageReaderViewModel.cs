/*
 * Backs the editing document for one reader record. It exposes the record's settings and live
 * status to bindings, loads related data through the shared client, and writes changes back on
 * save. Setting properties read and write straight through to Item, while the status properties
 * are computed from Item.Status and are refreshed when a matching hardware-status event arrives.
 * Initialize loads the item, its gateway and the camera and view lists at once, then builds the
 * schedule, holiday and access rows and watches them for changes. Saving sends the whole item when
 * dirty, replays the collected change trackers as per-slot and per-link calls, and then broadcasts
 * a RefreshRequired message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Also implements INotifyDataErrorInfo. Its only rule, a required display name, is reported
    /// only after a save has been attempted.
    /// </summary>
    public class EngageReaderViewModel : DocumentViewModel<EngageReaderInfo>, INotifyDataErrorInfo
    {
        /// <summary>
        /// Backing field for IsSubmitting. It is false until the first save attempt and is not set
        /// back to false anywhere in this class, so once a save has been tried, the name error
        /// stays live.
        /// </summary>
        bool isSubmitting;

        /// <summary>
        /// For an LE reader the device type is appended upper-cased in brackets, so an LE lock
        /// whose DeviceType is "lemb" shows as the lock type followed by " (LEMB)". A null device
        /// type leaves only the lock type. Every other lock type shows only the enum's ToString.
        /// </summary>
        public string EngageLockType => IsLE ? $"{Item.EngageLockType}{(DeviceType != null ? $" ({DeviceType.ToUpper()})" : "")}" : Item.EngageLockType.ToString();

        public bool IsSC => Item.EngageLockType == EngageLockTypes.SC;

        public bool IsNDE => Item.EngageLockType == EngageLockTypes.NDE;

        public bool IsLE => Item.EngageLockType == EngageLockTypes.LE;

        /// <summary>
        /// The device-type codes are compared exactly and case-sensitively, so a code in another
        /// case matches none of these groups. "ndeb" counts as Mb even though it is not one of the
        /// LE codes.
        /// </summary>
        public bool IsMb => Item.DeviceType == "lebmb" || Item.DeviceType == "lemb" || Item.DeviceType == "ndeb";

        public bool IsMs => Item.DeviceType == "lebms" || Item.DeviceType == "lems";

        public bool IsMd => Item.DeviceType == "lebmd" || Item.DeviceType == "lemd";

        public string SerialNumberShort
        {
            get => GetItemProperty(() => SerialNumberShort);
            // Storing the short serial also writes the long one.
            set
            {
                SetItemProperty(() => SerialNumberShort, value);
                // Left-pads with '0' to 32 characters, so "1A2B" becomes 28 zeros followed by
                // "1A2B". A value already 32 characters or longer is copied unchanged.
                Item.SerialNumberLong = value.PadLeft(32, '0');
            }
        }

        /// <summary>
        /// Virtual, so the proxy built by ViewModelSource raises change notifications for it.
        /// EditSerialNumber flips it, and OnPropertyChanged keeps its changes away from the base
        /// handler.
        /// </summary>
        public virtual bool AllowEditingSerialNumber { get; set; }

        /// <summary>
        /// Reads and writes the member of Item with the same name through the base class's item
        /// helpers. The setting properties below follow the same pattern.
        /// </summary>
        public int Relock
        {
            get => GetItemProperty(() => Relock);
            set => SetItemProperty(() => Relock, value);
        }

        public int DoorPropDelay
        {
            get => GetItemProperty(() => DoorPropDelay);
            set => SetItemProperty(() => DoorPropDelay, value);
        }

        public int AdaDelay
        {
            get => GetItemProperty(() => AdaDelay);
            set => SetItemProperty(() => AdaDelay, value);
        }

        public ReaderSensitivities ReaderSensitivity
        {
            get => GetItemProperty(() => ReaderSensitivity);
            set => SetItemProperty(() => ReaderSensitivity, value);
        }

        public Failures BatteryFailState
        {
            get => GetItemProperty(() => BatteryFailState);
            set => SetItemProperty(() => BatteryFailState, value);
        }

        public string DeviceType
        {
            get => GetItemProperty(() => DeviceType);
            set => SetItemProperty(() => DeviceType, value);
        }

        public LockOperationTypes Type
        {
            get => GetItemProperty(() => Type);
            set => SetItemProperty(() => Type, value);
        }

        /// <summary>
        /// One of the five prox flags that CheckAllProxConfig switches together.
        /// </summary>
        public bool ProxConfigGECASCI
        {
            get => GetItemProperty(() => ProxConfigGECASCI);
            set => SetItemProperty(() => ProxConfigGECASCI, value);
        }

        public bool ProxConfigGE4001
        {
            get => GetItemProperty(() => ProxConfigGE4001);
            set => SetItemProperty(() => ProxConfigGE4001, value);
        }

        public bool ProxConfigGE4002
        {
            get => GetItemProperty(() => ProxConfigGE4002);
            set => SetItemProperty(() => ProxConfigGE4002, value);
        }

        public bool ProxConfigAWID
        {
            get => GetItemProperty(() => ProxConfigAWID);
            set => SetItemProperty(() => ProxConfigAWID, value);
        }

        public bool ProxConfigHID
        {
            get => GetItemProperty(() => ProxConfigHID);
            set => SetItemProperty(() => ProxConfigHID, value);
        }

        /// <summary>
        /// One of the seven smart-card flags that CheckAllSmartCard switches together, along with
        /// IClassFormat.
        /// </summary>
        public bool SmartCard14443UID
        {
            get => GetItemProperty(() => SmartCard14443UID);
            set => SetItemProperty(() => SmartCard14443UID, value);
        }

        public bool SmartCard14443MiFare
        {
            get => GetItemProperty(() => SmartCard14443MiFare);
            set => SetItemProperty(() => SmartCard14443MiFare, value);
        }

        public bool SmartCard14443MiFarePlus
        {
            get => GetItemProperty(() => SmartCard14443MiFarePlus);
            set => SetItemProperty(() => SmartCard14443MiFarePlus, value);
        }

        public bool SmartCard14443NOC
        {
            get => GetItemProperty(() => SmartCard14443NOC);
            set => SetItemProperty(() => SmartCard14443NOC, value);
        }

        public bool SmartCard15693UID
        {
            get => GetItemProperty(() => SmartCard15693UID);
            set => SetItemProperty(() => SmartCard15693UID, value);
        }

        public bool SmartCardIClassUID
        {
            get => GetItemProperty(() => SmartCardIClassUID);
            set => SetItemProperty(() => SmartCardIClassUID, value);
        }

        public bool IClassFormat
        {
            get => GetItemProperty(() => IClassFormat);
            set => SetItemProperty(() => IClassFormat, value);
        }

        public bool InvalidCardAuditEnabled
        {
            get => GetItemProperty(() => InvalidCardAuditEnabled);
            set => SetItemProperty(() => InvalidCardAuditEnabled, value);
        }

        public bool FirstManInEnabled
        {
            get => GetItemProperty(() => FirstManInEnabled);
            set => SetItemProperty(() => FirstManInEnabled, value);
        }

        public bool PrivacyRapidBlick
        {
            get => GetItemProperty(() => PrivacyRapidBlick);
            set => SetItemProperty(() => PrivacyRapidBlick, value);
        }

        public bool DPSAuditsEnabled
        {
            get => GetItemProperty(() => DPSAuditsEnabled);
            set => SetItemProperty(() => DPSAuditsEnabled, value);
        }

        public bool BeeperEnabled
        {
            get => GetItemProperty(() => BeeperEnabled);
            set => SetItemProperty(() => BeeperEnabled, value);
        }

        /// <summary>
        /// Falls back to the localized Unknown text when the reader has reported no version.
        /// </summary>
        public string Version => Item.Version ?? Properties.Resources.Unknown;

        /// <summary>
        /// True when no update is running: the status is missing or empty, or holds one of the end
        /// states "completed", "failed" or "canceled". Any other value blocks a new update,
        /// including a code that FirmwareUpdateStatus does not map.
        /// </summary>
        public bool CanUpdateFirmware => string.IsNullOrEmpty(Item.Status?.FirmwareUpdateStatus) || Item.Status?.FirmwareUpdateStatus == "completed" || Item.Status?.FirmwareUpdateStatus == "failed" || Item.Status?.FirmwareUpdateStatus == "canceled";

        /// <summary>
        /// Maps the server's status codes to localized text by exact, case-sensitive match. A
        /// missing or empty status shows No_Status. A code not listed here is shown as it arrived,
        /// so "queued" would appear as "queued".
        /// </summary>
        public string FirmwareUpdateStatus => Item.Status?.FirmwareUpdateStatus == "pendingUpdate"
            ? Properties.Resources.Pending_Update
            : Item.Status?.FirmwareUpdateStatus == "inProgress"
                ? Properties.Resources.In_Progress
                : Item.Status?.FirmwareUpdateStatus == "suspended"
                    ? Properties.Resources.Suspended
                    : Item.Status?.FirmwareUpdateStatus == "suspended-lowbatt"
                        ? Properties.Resources.Suspended_Low_Battery
                        : Item.Status?.FirmwareUpdateStatus == "suspended-busy"
                            ? Properties.Resources.Suspended_Busy
                            : Item.Status?.FirmwareUpdateStatus == "completed"
                                ? Properties.Resources.Completed
                                : Item.Status?.FirmwareUpdateStatus == "pendingVerification"
                                    ? Properties.Resources.Pending_Verification
                                    : Item.Status?.FirmwareUpdateStatus == "pendingVerificationlowbatt"
                                        ? Properties.Resources.Pending_Verification_Low_Battery
                                        : Item.Status?.FirmwareUpdateStatus == "failed"
                                            ? Properties.Resources.Failed
                                            : Item.Status?.FirmwareUpdateStatus == "canceled"
                                                ? Properties.Resources.Canceled
                                                : string.IsNullOrEmpty(Item.Status?.FirmwareUpdateStatus)
                                                    ? Properties.Resources.No_Status
                                                    : Item.Status?.FirmwareUpdateStatus;

        /// <summary>
        /// Passed through as text; it is null when there is no status.
        /// </summary>
        public string FirmwareTransferCompletePercentage => Item.Status?.FirmwareTransferCompletePercentage;
        /// <summary>
        /// Spaces are stripped from the reported level, so "85 %" shows as "85%". A missing status
        /// or level shows Unknown.
        /// </summary>
        public string BatteryLevel => Item.Status?.BatteryLevel?.Replace(" ", "") ?? Properties.Resources.Unknown;

        /// <summary>
        /// Builds a new BitmapImage on every read, with the icon one step below the label. "High"
        /// gets the full bars, "Med" the high bars and "Low" the medium bars. Any other value,
        /// including no status, gets the low bars.
        /// </summary>
        public ImageSource SignalQuality => Item.Status?.SignalQuality == "High" ? new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/signal_full.png")) : Item.Status?.SignalQuality == "Med" ? new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/signal_high.png")) : Item.Status?.SignalQuality == "Low" ? new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/signal_medium.png")) : new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/signal_low.png"));
        /// <summary>
        /// Uses the same three exact codes as SignalQuality. Anything else, including a missing
        /// status, reads Unknown.
        /// </summary>
        public string SignalQualityTooltip => Item.Status?.SignalQuality == "High" ? Properties.Resources.High : Item.Status?.SignalQuality == "Med" ? Properties.Resources.Medium : Item.Status?.SignalQuality == "Low" ? Properties.Resources.Low : Properties.Resources.Unknown;

        /// <summary>
        /// Comparing with == true makes each status flag false when Status or the flag itself is
        /// null. The flags below use the same form.
        /// </summary>
        public bool IsOnline => Item.Status?.IsOnline == true;

        public bool IsBatteryLow => Item.Status?.IsLowBattery == true;

        public bool IsCriticalBattery => Item.Status?.IsCriticalBattery == true;

        public bool IsDoorOpen => Item.Status?.IsDoorOpen == true;

        public bool IsDoorHeldOpen => Item.Status?.IsDoorHeldOpen == true;

        public bool IsDoorForcedOpen => Item.Status?.IsDoorForcedOpen == true;

        public bool IsDeadboltExtended => Item.Status?.IsDeadboltExtended == true;

        public bool IsTampered => Item.Status?.IsTampered == true;

        public bool IsMagneticTampered => Item.Status?.IsMagneticTampered == true;

        /// <summary>
        /// Assigned from outside this class. Saving executes it with a null parameter after the
        /// item update, and only if it is set.
        /// </summary>
        public virtual DelegateCommand RefreshCameraAssociationsCommand { get; set; }

        public virtual DelegateCommand RefreshViewAssociationsCommand { get; set; }

        /// <summary>
        /// The limit of 16 matches the slots 0 to 15 that AddScheduleDuration picks from and that
        /// Saving writes out. CollectionChanged re-raises this flag.
        /// </summary>
        public bool IsMaximumScheduleDurationsReached => AssignedScheduleDurations.Count() >= 16;

        public bool IsMaximumUnlockSchedulesReached => AssignedUnlockSchedules.Count() >= 16;

        /// <summary>
        /// The limit of 32 matches the range AddHolidayDuration picks from.
        /// </summary>
        public bool IsMaximumHolidayDurationsReached => AssignedHolidayDurations.Count() >= 32;

        /// <summary>
        /// Set by LoadGateway to the single gateway that references this reader. It stays null when
        /// none does, and then Refresh sends nothing and UpdateFirmware cannot address a gateway.
        /// </summary>
        EngageIpGatewayInfo Gateway { get; set; }

        public virtual bool ViewAccess { get; set; }

        /// <summary>
        /// Re-evaluated on each read. The constructor's message handler raises it again when a
        /// "LoadLicenses" message arrives.
        /// </summary>
        public virtual bool EnableVideoManagement => GlobalContext.GetLicenseCameraCount(GlobalContext.CurrentFolder) > 0;

        /// <summary>
        /// Replaced wholesale in Initialize, so the setter must notify bindings. Being virtual lets
        /// the POCO proxy do that.
        /// </summary>
        public virtual ObservableCollection<EngageScheduleDurationItemViewModel> AssignedScheduleDurations { get; set; } = new ObservableCollection<EngageScheduleDurationItemViewModel>();

        public virtual ObservableCollection<EngageUnlockScheduleItemViewModel> AssignedUnlockSchedules { get; set; } = new ObservableCollection<EngageUnlockScheduleItemViewModel>();

        public virtual ObservableCollection<EngageHolidayItemViewModel> AssignedHolidayDurations { get; set; } = new ObservableCollection<EngageHolidayItemViewModel>();

        public virtual ObservableCollection<EngageAccessItemViewModel> AssignedAccesses { get; set; } = new ObservableCollection<EngageAccessItemViewModel>();

        /// <summary>
        /// Cameras holds every camera in the folder as the choices. AssignedCameras holds only
        /// those connected to this reader. Views and AssignedViews split the same way.
        /// </summary>
        public virtual ObservableCollection<AssociationViewModel> Cameras { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedCameras { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> Views { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedViews { get; set; } = new ObservableCollection<AssociationViewModel>();

        /// <summary>
        /// Set to false once a status request is sent, and back to true when a matching status
        /// event arrives.
        /// </summary>
        public virtual bool CanRefresh { get; set; } = true;

        /// <summary>
        /// Protected so that instances come through Create, which wraps construction in
        /// ViewModelSource.
        /// </summary>
        protected EngageReaderViewModel(EngageReaderInfo item) : base(item)
        {
            // A camera change or a "View" generic change in this folder reloads the matching pick
            // list. A "LoadLicenses" action re-evaluates EnableVideoManagement. Any message
            // carrying both a key and a name renames matching assigned camera and view rows,
            // whatever its folder.
            Messenger.Default.Register(this, async (RefreshRequired x) =>
            {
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
                }
                if (x.Action == "LoadLicenses")
                {
                    RaisePropertyChanged(() => EnableVideoManagement);
                }
                // The rename runs for messages of any type and folder, because only the key and
                // the name are checked.
                if (x.ItemKey != null && x.CommonName != null)
                {
                    foreach (var association in AssignedCameras.Where(y => y.Key == x.ItemKey))
                    {
                        association.CommonName = x.CommonName;
                    }
                    foreach (var association in AssignedViews.Where(y => y.Key == x.ItemKey))
                    {
                        association.CommonName = x.CommonName;
                    }
                }
            });
        }

        /// <summary>
        /// Returns an already completed task. The caption falls back to New_Reader while the item
        /// has no name. Folder is assigned only after construction, so the constructor body itself
        /// must not read it.
        /// </summary>
        public static Task<EngageReaderViewModel> Create(FolderInfo folder, EngageReaderInfo engageReader)
        {
            EngageReaderViewModel engageReaderViewModel = ViewModelSource.Create(() => new EngageReaderViewModel(engageReader));
            engageReaderViewModel.Caption = engageReaderViewModel.CommonName ?? Properties.Resources.New_Reader;
            engageReaderViewModel.CaptionImage = new BitmapImage(new Uri("pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/reader.png"));
            engageReaderViewModel.Folder = folder;
            return Task.FromResult(engageReaderViewModel);
        }

        /// <summary>
        /// The six loads run at once. A loader that rethrows, which they do while IsInitialized is
        /// false, ends up in the catch below, which reports the error and closes the document.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                await Task.WhenAll(
                    LoadItem(),
                    LoadGateway(),
                    LoadAssignedCameras(),
                    LoadCameras(),
                    LoadAssignedViews(),
                    LoadViews()
                );
                // Null slots are skipped, and each row keeps its position in the array as its slot
                // number, so [A, null, B] gives rows with indexes 0 and 2.
                AssignedScheduleDurations =
                    new ObservableCollection<EngageScheduleDurationItemViewModel>
                    (
                        from x in Item.ScheduleDurations where x != null
                        select new EngageScheduleDurationItemViewModel(Item.ScheduleDurations.ToList().IndexOf(x), x)
                    );
                AssignedUnlockSchedules =
                    new ObservableCollection<EngageUnlockScheduleItemViewModel>
                    (
                        from x in Item.AutoUnlockSchedules where x != null
                        select new EngageUnlockScheduleItemViewModel(Item.AutoUnlockSchedules.ToList().IndexOf(x), x)
                    );
                // Built the same way over the holiday array, keeping each entry's array position
                // as its slot.
                AssignedHolidayDurations = new ObservableCollection<EngageHolidayItemViewModel>
                (
                    from x in Item.ReaderHolidays where x != null
                    select new EngageHolidayItemViewModel(Item.ReaderHolidays.ToList().IndexOf(x), x)
                );
                // Only links with the relation "Person" become rows, sorted by name. Each row's
                // selected schedules come from the link's BSON metadata.
                AssignedAccesses = new ObservableCollection<EngageAccessItemViewModel>
                (
                    from x in Item.ObjectLinks.Where(x => x.Relation == "Person").OrderBy(x => x.CommonName)
                    select new EngageAccessItemViewModel(false, x.LinkedObjectKey, x.CommonName, x.MetaDataBson.FromBson<AccessMetadata>().Schedules, Folder.Key)
                );
                // Hooked after the collections are replaced, because a handler on the earlier
                // empty instances would never see the rows the user edits. AssignedCameras and
                // AssignedViews were already replaced by their loaders during the WhenAll above.
                AddCollectionChangedEventHandler(AssignedScheduleDurations);
                AddCollectionChangedEventHandler(AssignedUnlockSchedules);
                AddCollectionChangedEventHandler(AssignedHolidayDurations);
                AddCollectionChangedEventHandler(AssignedAccesses);
                AddCollectionChangedEventHandler(AssignedCameras);
                AddCollectionChangedEventHandler(AssignedViews);
                // Raised here because the collections were swapped without going through
                // CollectionChanged, and these flags count them.
                RaisePropertyChanged(() => IsMaximumScheduleDurationsReached);
                RaisePropertyChanged(() => IsMaximumUnlockSchedulesReached);
                RaisePropertyChanged(() => IsMaximumHolidayDurationsReached);
            }
            catch (Exception e)
            {
                // A failed load shows the handled error text and closes the document rather than
                // leaving it half filled.
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(EngageReaderViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        /// <summary>
        /// The names listed are derived values, status values or UI state. They are kept away from
        /// the base handler, which receives every other property change.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(IsMaximumScheduleDurationsReached)
                && e.PropertyName != nameof(IsMaximumUnlockSchedulesReached)
                && e.PropertyName != nameof(IsMaximumHolidayDurationsReached)
                && e.PropertyName != nameof(CanRefresh)
                && e.PropertyName != nameof(Version)
                && e.PropertyName != nameof(CanUpdateFirmware)
                && e.PropertyName != nameof(AllowEditingSerialNumber)
                && e.PropertyName != nameof(FirmwareTransferCompletePercentage)
                && e.PropertyName != nameof(BatteryLevel)
                && e.PropertyName != nameof(SignalQuality)
                && e.PropertyName != nameof(SignalQualityTooltip)
                && e.PropertyName != nameof(IsOnline)
                && e.PropertyName != nameof(IsBatteryLow)
                && e.PropertyName != nameof(IsCriticalBattery)
                && e.PropertyName != nameof(IsDoorOpen)
                && e.PropertyName != nameof(IsDoorHeldOpen)
                && e.PropertyName != nameof(IsDoorForcedOpen)
                && e.PropertyName != nameof(IsDeadboltExtended)
                && e.PropertyName != nameof(IsTampered)
                && e.PropertyName != nameof(IsMagneticTampered)
                && e.PropertyName != nameof(ViewAccess)
                && e.PropertyName != nameof(Cameras)
                && e.PropertyName != nameof(Views)
            )
            {
                base.OnPropertyChanged(sender, e);
            }

            // The caption follows the name, and a blank or whitespace-only name falls back to
            // New_Reader.
            if (e.PropertyName == nameof(CommonName))
            {
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Reader;
            }
        }

        /// <summary>
        /// Any change to a watched collection can cross a slot limit, so all three limit flags are
        /// raised again before the base class handles the change.
        /// </summary>
        protected override void CollectionChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => IsMaximumScheduleDurationsReached);
            RaisePropertyChanged(() => IsMaximumUnlockSchedulesReached);
            RaisePropertyChanged(() => IsMaximumHolidayDurationsReached);
            base.CollectionChanged(sender, e);
        }

        /// <summary>
        /// Looks up the gateway that references this reader under "EngageReader".
        /// </summary>
        async Task LoadGateway()
        {
            try
            {
                // SingleOrDefault yields null when no gateway references the reader and throws
                // when more than one does.
                Gateway = (await GlobalContext.Client.GetReferencingObjectsAsync<EngageIpGatewayInfo>(Item, "EngageReader")).SingleOrDefault();
            }
            catch (Exception e)
            {
                // Until initialization is done the error is passed up to Initialize. Later
                // failures are only handled, and Gateway keeps its old value.
                if (!IsInitialized)
                {
                    throw;
                }
                GlobalContext.HandleException(e, nameof(EngageReaderViewModel), nameof(LoadGateway));
            }
        }

        public async Task LoadAssignedCameras()
        {
            try
            {
                // A new reader without a key has no connections yet, so AssignedCameras stays
                // empty.
                if (Item.Key != null)
                {
                    var cameras = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "Camera");
                    // OfType drops connected objects that are not cameras, and the rows are sorted
                    // by name.
                    AssignedCameras = new ObservableCollection<AssociationViewModel>
                    (
                        from x in cameras.OfType<CameraInfo>().OrderBy(x => x.CommonName)
                        select new AssociationViewModel(x, true)
                    );
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }
                GlobalContext.HandleException(e, nameof(CameraViewModel), nameof(LoadAssignedCameras));
            }
        }

        public async Task LoadCameras()
        {
            try
            {
                // Without read permission for cameras the list is not loaded and keeps its earlier
                // contents, which are empty at first.
                if (GlobalContext.HasReadPermission("Camera"))
                {
                    var cameras = await GlobalContext.Client.GetCamerasAsync(Folder);
                    Cameras = new ObservableCollection<AssociationViewModel>
                    (
                        from x in cameras
                        select new AssociationViewModel(x, true)
                    );
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }
                GlobalContext.HandleException(e, nameof(CameraViewModel), nameof(LoadCameras));
            }
        }

        public async Task LoadAssignedViews()
        {
            try
            {
                // As with cameras, an unsaved reader without a key keeps an empty list, and only
                // GenericInfo objects become rows.
                if (Item.Key != null)
                {
                    var views = await GlobalContext.Client.GetConnectedObjectsAsync(Item, "View");
                    AssignedViews = new ObservableCollection<AssociationViewModel>
                    (
                        from x in views.OfType<GenericInfo>().OrderBy(x => x.CommonName)
                        select new AssociationViewModel(x, true)
                    );
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }
                GlobalContext.HandleException(e, nameof(CameraViewModel), nameof(LoadAssignedCameras));
            }
        }

        public async Task LoadViews()
        {
            try
            {
                // Gated on read permission for generics, since views are generic objects of kind
                // "View".
                if (GlobalContext.HasReadPermission("Generic"))
                {
                    var views = await GlobalContext.Client.GetGenericsAsync(Folder, "View");
                    Views = new ObservableCollection<AssociationViewModel>
                    (
                        from x in views
                        select new AssociationViewModel(x, true)
                    );
                }
            }
            catch (Exception e)
            {
                if (!IsInitialized)
                {
                    throw;
                }
                GlobalContext.HandleException(e, nameof(CameraViewModel), nameof(LoadCameras));
            }
        }

        /// <summary>
        /// Bound to the edit button and flips the serial field between read-only and editable.
        /// </summary>
        public void EditSerialNumber() => AllowEditingSerialNumber = !AllowEditingSerialNumber;

        /// <summary>
        /// Acts as a toggle for the group. If any of the seven flags is off, all are turned on;
        /// only when all are on are they all turned off. Six on with IClassFormat off therefore
        /// sets all seven on. The right side is evaluated once, before the chained assignments.
        /// </summary>
        public void CheckAllSmartCard()
        {
            SmartCard14443UID = SmartCard14443MiFare = SmartCard14443MiFarePlus = SmartCard14443NOC = SmartCard15693UID = SmartCardIClassUID = IClassFormat = !SmartCard14443UID || !SmartCard14443MiFare || !SmartCard14443MiFarePlus || !SmartCard14443NOC || !SmartCard15693UID || !SmartCardIClassUID || !IClassFormat;
        }

        /// <summary>
        /// The same toggle for the five prox flags: one cleared flag turns all five on, and all
        /// five set turns them off.
        /// </summary>
        public void CheckAllProxConfig()
        {
            ProxConfigGECASCI = ProxConfigGE4001 = ProxConfigGE4002 = ProxConfigAWID = ProxConfigHID = !ProxConfigGECASCI || !ProxConfigGE4001 || !ProxConfigGE4002 || !ProxConfigAWID || !ProxConfigHID;
        }

        /// <summary>
        /// Fetches the firmware specs for this device type and offers their versions in a dialog.
        /// On OK it publishes an updateReader command to this reader's gateway. Progress then
        /// arrives through status events; this method does not change CanUpdateFirmware itself.
        /// </summary>
        public async Task UpdateFirmware()
        {
            try
            {
                var firmwareSpecs = await GlobalContext.Client.GetEngageFirmwareSpecAsync(Folder, Item.DeviceType);
                var vm = UpdateFirmwareViewModel.ShowDialog(firmwareSpecs.Select(x => x.Version));
                if (vm.ButtonResult == PromptButtons.Ok)
                {
                    // The chosen version is matched exactly. Two specs with the same version make
                    // SingleOrDefault throw, and that error is shown by the catch below.
                    var updateFirmwareVersion = firmwareSpecs.SingleOrDefault(x => x.Version == vm.Version);
                    // The payload carries the first link's Href as the download address, together
                    // with the device type and the chosen version.
                    await GlobalContext.Client.PublishEventAsync(Folder, "EngageServiceCommands", new MonikerItem { Namespace = "EngageServiceCommands", Nickname = "engage-command:updateReader" }, DateTime.UtcNow, new
                    {
                        firmwareUrl = updateFirmwareVersion.Links.First().Href,
                        deviceType = Item.DeviceType,
                        version = vm.Version
                    }, Gateway.AsObjectLink("EngageGateway"));
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(EngageReaderViewModel), nameof(UpdateFirmware)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Asks the gateway for a fresh status and disables the button until a matching status
        /// event re-enables it. Without a gateway nothing is sent and CanRefresh keeps its value.
        /// </summary>
        public async Task Refresh()
        {
            try
            {
                if (Gateway != null)
                {
                    await GlobalContext.Client.PublishEventAsync(Folder, "EngageServiceCommands", new MonikerItem { Namespace = "EngageServiceCommands", Nickname = "engage-command:getStatus" }, DateTime.UtcNow, new { }, Gateway.AsObjectLink("EngageGateway"));
                    CanRefresh = false;
                }
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(EngageReaderViewModel), nameof(Refresh)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public void AddScheduleDuration()
        {
            // Picks the lowest slot from 0 to 15 that no row holds, so rows at 0, 1 and 3 give
            // slot 2. First throws InvalidOperationException when all sixteen are held, which is
            // the state IsMaximumScheduleDurationsReached reports.
            var index = Enumerable.Range(0, 16).Except(AssignedScheduleDurations.Select(x => x.Index)).First();
            AssignedScheduleDurations.Insert(index, new EngageScheduleDurationItemViewModel(index, null));
        }

        public void DeleteScheduleDuration(EngageScheduleDurationItemViewModel scheduleDuration)
        {
            // Removing a row raises the collection change that records the delete. Saving then
            // clears that slot on the server.
            AssignedScheduleDurations.Remove(scheduleDuration);
        }

        public void AddUnlockSchedule()
        {
            // Takes the lowest free slot from 0 to 15, and the row is placed in slot order.
            // Throws when all 16 are used.
            var index = Enumerable.Range(0, 16).Except(AssignedUnlockSchedules.Select(x => x.Index)).First();
            // Counting the rows with a lower slot gives the insert position, so with rows at 0, 1
            // and 3 the new slot 2 goes to position 2, before slot 3.
            AssignedUnlockSchedules.Insert(AssignedUnlockSchedules.Count(x => x.Index < index), new EngageUnlockScheduleItemViewModel(index, null));
        }

        public void DeleteUnlockSchedule(EngageUnlockScheduleItemViewModel scheduleDuration)
        {
            AssignedUnlockSchedules.Remove(scheduleDuration);
        }

        public void AddHolidayDuration()
        {
            // Picks the lowest free slot from 0 to 31 and appends the row at the end instead of
            // placing it in slot order.
            var index = Enumerable.Range(0, 32).Except(AssignedHolidayDurations.Select(x => x.Index)).First();
            AssignedHolidayDurations.Add(new EngageHolidayItemViewModel(index, null));
        }

        public void DeleteHolidayDuration(EngageHolidayItemViewModel holidayDuration)
        {
            AssignedHolidayDurations.Remove(holidayDuration);
        }

        public void AddAccess()
        {
            // Adds a blank row with no person. Saving refuses while a row has errors, and a row
            // without a person triggers the Please_select_a_person message.
            AssignedAccesses.Add(new EngageAccessItemViewModel(false, null, null, null, null));
        }

        public void DeleteAccess(EngageAccessItemViewModel access)
        {
            AssignedAccesses.Remove(access);
        }

        /// <summary>
        /// Applies the same any-off-turns-all-on toggle to the seven weekdays of either schedule
        /// row type. Any other view model is ignored.
        /// </summary>
        public void CheckAllDays(ViewModel schedule)
        {
            if (schedule is EngageScheduleDurationItemViewModel scheduleDuration)
            {
                scheduleDuration.Sunday = scheduleDuration.Monday = scheduleDuration.Tuesday = scheduleDuration.Wednesday = scheduleDuration.Thursday = scheduleDuration.Friday = scheduleDuration.Saturday = !scheduleDuration.Sunday || !scheduleDuration.Monday || !scheduleDuration.Tuesday || !scheduleDuration.Wednesday || !scheduleDuration.Thursday || !scheduleDuration.Friday || !scheduleDuration.Saturday;
            }
            if (schedule is EngageUnlockScheduleItemViewModel unlockSchedule)
            {
                unlockSchedule.Sunday = unlockSchedule.Monday = unlockSchedule.Tuesday = unlockSchedule.Wednesday = unlockSchedule.Thursday = unlockSchedule.Friday = unlockSchedule.Saturday = !unlockSchedule.Sunday || !unlockSchedule.Monday || !unlockSchedule.Tuesday || !unlockSchedule.Wednesday || !unlockSchedule.Thursday || !unlockSchedule.Friday || !unlockSchedule.Saturday;
            }
        }

        protected override void OnEventMessageReceived(EventMessageReceived message)
        {
            // The work is marshalled onto the UI thread with BeginInvoke. If no DispatcherService
            // is available the message is dropped.
            DispatcherService?.BeginInvoke((Action)(() =>
            {
                // Only hardware-status events linked under "Reader" to this reader's Key are
                // handled.
                if (message.Data.EventTypeKey == GlobalContext.EngageHardwareStatusChangedEventType?.Key)
                {
                    if (message.Data.ObjectLinks.Any(x => x.Relation == "Reader" && x.LinkedObjectKey == Key))
                    {
                        // Only Status is taken from the decoded payload. The rest of the decoded
                        // reader is discarded, so unsaved edits on Item survive.
                        Item.Status = message.Data.EventDataBsonBase64.BsonBase64To<EngageReaderInfo>().Status;
                        CanRefresh = true;
                        // Each status-derived property is raised by name, because none of them has
                        // a setter that would notify on its own.
                        RaisePropertyChanged(() => Version);
                        RaisePropertyChanged(() => CanUpdateFirmware);
                        RaisePropertyChanged(() => FirmwareTransferCompletePercentage);
                        RaisePropertyChanged(() => BatteryLevel);
                        RaisePropertyChanged(() => SignalQuality);
                        RaisePropertyChanged(() => SignalQualityTooltip);
                        RaisePropertyChanged(() => IsOnline);
                        RaisePropertyChanged(() => IsBatteryLow);
                        RaisePropertyChanged(() => IsCriticalBattery);
                        RaisePropertyChanged(() => IsDoorOpen);
                        RaisePropertyChanged(() => IsDoorHeldOpen);
                        RaisePropertyChanged(() => IsDoorForcedOpen);
                        RaisePropertyChanged(() => IsDeadboltExtended);
                        RaisePropertyChanged(() => IsTampered);
                        RaisePropertyChanged(() => IsMagneticTampered);
                    }
                }
            }));
        }

        public override async Task Saving()
        {
            try
            {
                // Set first so that GetErrors starts reporting an empty name and the tracked
                // access rows start showing their own errors.
                IsSubmitting = true;
                // The name check comes first and the access-row check second. Either failing falls
                // through to the error handling after these blocks.
                if (!HasErrors)
                {
                    if (!AssignedAccesses.Any(x => x.HasErrors))
                    {
                        if (IsDirty)
                        {
                            // Rebuilds full 16-slot arrays from the rows by their slot numbers,
                            // with null for empty slots. Rows at slots 0 and 2 give [s0, null, s2]
                            // followed by 13 nulls.
                            Item.ScheduleDurations = Enumerable.Range(0, 16).Select(i => AssignedScheduleDurations.FirstOrDefault(x => x.Index == i)?.Item).ToArray();
                            Item.AutoUnlockSchedules = Enumerable.Range(0, 16).Select(i => AssignedUnlockSchedules.FirstOrDefault(x => x.Index == i)?.Item).ToArray();
                            // The whole item is sent only when it is dirty. The per-slot and
                            // per-link calls below run whatever IsDirty says.
                            await GlobalContext.Client.UpdateEngageReaderAsync(Item);
                            IsDirty = false;
                        }
                        RefreshCameraAssociationsCommand?.Execute(null);
                        RefreshViewAssociationsCommand?.Execute(null);
                        // A copy is taken because trackers are removed from ChangeTrackers inside
                        // the loop.
                        var changeTrackers = ChangeTrackers.ToList();
                        foreach (var changeTracker in changeTrackers)
                        {
                            if (changeTracker.KeepObject is EngageScheduleDurationItemViewModel scheduleDuration)
                            {
                                // Add and Update both write the slot. A deleted schedule duration
                                // is written as null through the same call, while unlock schedules
                                // and holidays have their own delete calls.
                                if (changeTracker.ChangeType == ChangeType.Add || changeTracker.ChangeType == ChangeType.Update)
                                {
                                    await GlobalContext.Client.UpdateEngageReadeScheduleAsync(Item, scheduleDuration.Index, scheduleDuration.Item);
                                }
                                else if (changeTracker.ChangeType == ChangeType.Delete)
                                {
                                    await GlobalContext.Client.UpdateEngageReadeScheduleAsync(Item, scheduleDuration.Index, null);
                                }
                            }
                            if (changeTracker.KeepObject is EngageUnlockScheduleItemViewModel unlockSchedule)
                            {
                                if (changeTracker.ChangeType == ChangeType.Add || changeTracker.ChangeType == ChangeType.Update)
                                {
                                    await GlobalContext.Client.UpdateAutoUnlockScheduleAsync(Item, unlockSchedule.Index, unlockSchedule.Item);
                                }
                                else if (changeTracker.ChangeType == ChangeType.Delete)
                                {
                                    await GlobalContext.Client.DeleteAutoUnlockScheduleAsync(Item, unlockSchedule.Index);
                                }
                            }
                            if (changeTracker.KeepObject is EngageHolidayItemViewModel holiday)
                            {
                                if (changeTracker.ChangeType == ChangeType.Add || changeTracker.ChangeType == ChangeType.Update)
                                {
                                    await GlobalContext.Client.UpdateEngageReaderHolidayAsync(Item, holiday.Index, holiday.Item);
                                }
                                else if (changeTracker.ChangeType == ChangeType.Delete)
                                {
                                    await GlobalContext.Client.DeleteEngageReaderHolidayAsync(Item, holiday.Index);
                                }
                            }
                            if (changeTracker.KeepObject is AssociationViewModel association)
                            {
                                if (association.Item is CameraInfo cameraInfo)
                                {
                                    if (changeTracker.ChangeType == ChangeType.Add)
                                    {
                                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, cameraInfo, "Camera");
                                    }
                                    else if (changeTracker.ChangeType == ChangeType.Update)
                                    {
                                        // An Update is a swap: the camera held before is
                                        // disconnected first, then the current one is connected.
                                        // PreviousItem is cast to the same kind as the current
                                        // item.
                                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item, (CameraInfo)association.PreviousItem, "Camera");
                                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, cameraInfo, "Camera");
                                    }
                                    else if (changeTracker.ChangeType == ChangeType.Delete)
                                    {
                                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item, cameraInfo, "Camera");
                                    }
                                }
                                else if (association.Item is GenericInfo genericInfo)
                                {
                                    if (changeTracker.ChangeType == ChangeType.Add)
                                    {
                                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, genericInfo, "View");
                                    }
                                    else if (changeTracker.ChangeType == ChangeType.Update)
                                    {
                                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item, (GenericInfo)association.PreviousItem, "View");
                                        await GlobalContext.Client.AssignConnectedObjectAsync(Item, genericInfo, "View");
                                    }
                                    else if (changeTracker.ChangeType == ChangeType.Delete)
                                    {
                                        await GlobalContext.Client.RemoveConnectedObjectAsync(Item, genericInfo, "View");
                                    }
                                }
                                // Cleared once the association has been sent, so a later save does
                                // not disconnect the old object again.
                                association.PreviousItem = null;
                            }

                            // Person trackers stay: the person links below are read from them.
                            if (changeTracker.KeepObject is not EngageAccessItemViewModel)
                                ChangeTrackers.Remove(changeTracker);
                        }
                        // Each person key is handled once, however many trackers touched it. If a
                        // row for that key still exists, the link is written again with its
                        // selected schedules. If not, the link is removed. The person a row was
                        // changed away from (its PreviousItem) is visited too, so that person's old
                        // link is removed unless another row still holds them.
                        foreach (var personKey in ChangeTrackers.Where(x => x.KeepObject is EngageAccessItemViewModel).Select(x => (EngageAccessItemViewModel)x.KeepObject).SelectMany(x => new[] { x.PersonKey, x.Person.PreviousItem?.Key }).Where(x => x != null).Distinct())
                        {
                            // If two rows hold the same person, the first row's schedule selection
                            // is the one written.
                            var access = AssignedAccesses.FirstOrDefault(x => x.PersonKey == personKey);
                            if (access != null)
                            {
                                // The row's person object is used when loaded, otherwise a
                                // PersonInfo carrying only the key. The metadata lists the slot
                                // indexes of the selected schedules, such as [0, 3].
                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, access.Person.Item ?? new PersonInfo { Key = personKey }, "Person", false, new AccessMetadata { Schedules = access.AccessSchedules.Where(x => x.IsSelected).Select(x => x.Index).ToArray() });
                            }
                            else
                            {
                                await GlobalContext.Client.RemoveConnectedObjectAsync(Item, new PersonInfo { Key = personKey }, "Person");
                            }
                        }
                        // This is cleared only after every call has succeeded. A failure partway
                        // through keeps the unsent trackers and the person trackers; a retry
                        // writes those person links again from the current rows. The previous
                        // persons are cleared with them, so a later save does not remove them again.
                        foreach (var access in AssignedAccesses) access.Person.PreviousItem = null;
                        ChangeTrackers.Clear();
                        // Sent only after every call has succeeded. It carries the current name,
                        // so listeners holding rows for this key rename them.
                        Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(EngageReaderInfo), ItemKey = Item.Key, CommonName = Item.CommonName });
                        // Returning here skips the access-error handling below, which is reached
                        // only when a check failed.
                        return;
                    }
                }
                // Switches to the access view so the failing rows can be seen. The message box
                // appears only for rows with no person chosen. A missing name alone shows no box
                // and relies on the field's error display.
                if (AssignedAccesses.Any(x => x.HasErrors))
                {
                    ViewAccess = true;
                    if (AssignedAccesses.Any(x => x.PersonKey == null))
                    {
                        DXMessageBox.Show(Properties.Resources.Please_select_a_person, Properties.Resources.Access, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including one partway through the tracker calls, is shown here.
                // IsDirty and the unsent trackers keep their state for the next attempt.
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(EngageReaderViewModel), nameof(Saving)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public override void Delete(Action action)
        {
            // Replaces the caller's action: the passed-in value is overwritten and only this one
            // reaches base.Delete.
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteEngageReaderAsync(Item);
                    // Carries the key but no name, so the rename branch in message handlers is
                    // skipped.
                    Messenger.Default.Send(new RefreshRequired { FolderKey = Folder.Key, ForType = typeof(EngageReaderInfo), ItemKey = Item.Key });
                    Close();
                }
                catch (Exception e)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(e, nameof(EngageReaderViewModel), nameof(Delete)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                }
            };
            base.Delete(action);
        }

        #region INotifyDataErrorInfo

        /// <summary>
        /// Excluded from generated fields, since it is internal state and not a reader setting.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                // Raising CommonName makes bindings ask GetErrors again, which is how the name
                // error appears on submit.
                RaisePropertyChanged(() => CommonName);
                // Only access rows that have a change tracker receive the flag, so untouched rows
                // do not start showing errors.
                foreach (var access in ChangeTrackers.Select(x => x.KeepObject).OfType<EngageAccessItemViewModel>())
                {
                    access.IsSubmitting = value;
                }
            }
        }

        /// <summary>
        /// A null name asks for object-level errors, and the name rule answers both forms. An empty
        /// name before any save attempt returns null, so no error shows.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting && string.IsNullOrEmpty(CommonName))
                {
                    return new[] { Properties.Resources.Please_enter_a_display_name };
                }
            }
            return null;
        }

        [Display(AutoGenerateField = false)]
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion // INotifyDataErrorInfo
    }
}
