/*
 * Constructor and bindable state of the reader document view model. The constructor subscribes to
 * RefreshRequired messages through the DevExpress Messenger and, based on each message's item key,
 * folder key, target type and action, either closes the document or reloads dependent lists such
 * as peripherals, areas, schedules, downstreams, elevator levels, cameras, views and custom forms.
 * Most hand-written properties are facades over the wrapped Item: they pattern-match on its
 * concrete reader subtype to read and write its fields, fall back to a neutral default when the
 * subtype does not match, and raise notifications for the computed flags that depend on them.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public partial class ReaderViewModel : DocumentViewModel<DorveviaReaderInfo>, INotifyDataErrorInfo
    {
        #region Constructor

        /// <summary>
        /// The registration passes this view model as the recipient, so the lambda below runs on
        /// every RefreshRequired message sent through Messenger.Default while the registration
        /// lasts.
        /// </summary>
        protected ReaderViewModel(DorveviaReaderInfo item) : base(item)
        {
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // Nothing below runs until both Controller and Downstream are set, including the
                // camera and view renames at the end of the handler.
                if (Controller is null || Downstream is null) return;

                // Because && binds tighter than ||, the ObjectLinks test is a single alternative.
                // The reader matches when the message targets its controller, its downstream,
                // itself, or an object linked to it with relation "Reader".
                if (x.ItemKey == Controller.Key || x.ItemKey == Downstream.Key || x.ItemKey == Key || Item?.ObjectLinks != null &&
                    Item.ObjectLinks.Any(y => y.LinkedObjectKey == x.ItemKey && y.Relation == "Reader"))
                {
                    // Only a "Delete" action on a matching key closes the document. The edits are
                    // discarded because the underlying object is gone.
                    if (x.Action == "Delete")
                    {
                        CloseWithoutSaving();
                    }
                }

                // Reloads apply only to messages scoped to this reader's folder. The type checks
                // below are independent ifs, so each message triggers at most one type-specific
                // reload plus the two common reloads at the end.
                if (x.FolderKey == Folder.Key)
                {
                    if (x.ForType == typeof(DorveviaInputInfo) || x.ForType == typeof(DorveviaOutputInfo))
                    {
                        // The three peripheral lists load concurrently. The handler resumes only
                        // after all three tasks complete.
                        await Task.WhenAll(LoadRex(), LoadContact(), LoadStrike());
                    }

                    if (x.ForType == typeof(ControllerInfo))
                    {
                        await LoadLocalAreas();
                    }

                    if (x.ForType == typeof(ScheduleInfo))
                    {
                        await LoadSchedules();
                    }

                    if (x.ForType == typeof(DownstreamInfo))
                    {
                        // These run one after another because the alternate reader appears to be
                        // resolved against the freshly loaded downstream lists. For a
                        // DownstreamInfo message the same two loads run again just below.
                        await LoadDownstreamsForController();
                        await LoadDownstreamsForAlternateReader();
                        await LoadAlternateReader();
                    }

                    if (x.ForType == typeof(ElevatorAccessLevelInfo))
                    {
                        await LoadElevatorAccessLevels();
                    }

                    if (x.ForType == typeof(CameraInfo)) await LoadCameras();

                    // GenericInfo messages are told apart by GenericTypeName. nameof(View) is the
                    // literal "View".
                    if (x.ForType == typeof(GenericInfo) && x.GenericTypeName == nameof(View)) await LoadViews();
                    if (x.ForType == typeof(GenericInfo) && x.GenericTypeName== "CustomForm") await LoadCustomForms();

                    // These two loads run for every folder-matching message, whatever its type.
                    await LoadDownstreamsForAlternateReader();
                    await LoadAlternateReader();
                }

                // This check compares against Item.Key, while the delete check above uses the view
                // model's Key.
                if (x.ItemKey == Item.Key && x.Action == "LoadSlaveReader") await LoadSlaveReader();

                if (x.ItemKey == Downstream.Key && x.Action == "LoadUsedAddresses")
                {
                    await LoadUsedAddresses();
                }

                // This check does not look at the key, so every "LoadLicenses" message
                // re-evaluates EnableVideoManagement and its licence count.
                if (x.Action == "LoadLicenses")
                {
                    RaisePropertyChanged(() => EnableVideoManagement);
                }

                // Rename propagation does not depend on the folder. Any message carrying both a
                // key and a common name renames matching entries in AssignedCameras and
                // AssignedViews, so the lists stay current without a reload.
                if (x.ItemKey != null && x.CommonName != null)
                {
                    foreach (var camera in AssignedCameras.Where(y => y.Key == x.ItemKey)) camera.CommonName = x.CommonName;

                    foreach (var view in AssignedViews.Where(y => y.Key == x.ItemKey)) view.CommonName = x.CommonName;
                }
            });
        }

        #endregion

        #region Collections, properties and backing fields

        #region Collections

        public virtual ObservableCollection<BaseViewModel<LocalAreaInfo>> LocalAreas { get; set; } = new ObservableCollection<BaseViewModel<LocalAreaInfo>>();

        /// <summary>
        /// Unlike most collections here, this one has no initializer, so it is null until it is
        /// assigned.
        /// </summary>
        public virtual ObservableCollection<ScheduleInfo> Schedules { get; set; }

        private ScheduleInfo AlwaysSchedule { get; set; }

        public virtual ObservableCollection<ReaderModeViewModel> ReaderModes { get; set; } = new ObservableCollection<ReaderModeViewModel>();
        /// <summary>
        /// This collection also starts null until it is assigned.
        /// </summary>
        public virtual ObservableCollection<HgEventTriggerItem> HgEventTriggers { get; set; }

        /// <summary>
        /// Reloaded indirectly when a "LoadUsedAddresses" message arrives for this reader's
        /// downstream.
        /// </summary>
        private ObservableCollection<int> UsedAddresses { get; set; } = new ObservableCollection<int>();

        public virtual ObservableCollection<TwoWayBindableTuple<int, string>> AvailableAddresses { get; set; } = new ObservableCollection<TwoWayBindableTuple<int, string>>();

        public virtual ObservableCollection<DownstreamInfo> DownstreamsForController { get; set; } = new ObservableCollection<DownstreamInfo>();

        /// <summary>
        /// Helps to populate how many readers should show
        /// </summary>
        private int MaxReaders { get; set; }

        private HardwareMappingItemModel[] ReaderMappings { get; set; }

        public virtual int FirstInputAddress { get; set; }

        public virtual int FirstOutputAddress { get; set; }



        public virtual ObservableCollection<ElevatorAccessLevelInfo> ElevatorAccessLevels { get; set; } = new ObservableCollection<ElevatorAccessLevelInfo>();

        public string CurrentElevatorOverrideAccessLevelKey { get; set; } = string.Empty;

        public virtual int ElevatorRelayTime { get; set; }

        public virtual int ElevatorPushButtonTime { get; set; }

        public virtual IEnumerable<CustomFormItemViewModel> CustomFormItems { get; set; } = new List<CustomFormItemViewModel>();

        public virtual ObservableCollection<AssociationViewModel> Cameras { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedCameras { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> Views { get; set; } = new ObservableCollection<AssociationViewModel>();

        public virtual ObservableCollection<AssociationViewModel> AssignedViews { get; set; } = new ObservableCollection<AssociationViewModel>();

        #endregion
        
        private InstanceSettingsInfo Settings { get; set; }

        /// <summary>
        /// The value is kept in the BindableBase property storage. SelectedTabIndex is derived from
        /// it, so the setter also raises that property's notification.
        /// </summary>
        private Tab SelectedTab
        {
            get => GetProperty(() => SelectedTab);
            set
            {
                SetProperty(() => SelectedTab, value);
                RaisePropertyChanged(() => SelectedTabIndex);
            }
        }

        /// <summary>
        /// The index is the Tab enum's underlying integer. For example, setting 2 parses the string
        /// "2", and Enum.Parse turns a numeric string into (Tab)2 even when no member has that
        /// value.
        /// </summary>
        public virtual int SelectedTabIndex
        {
            get => (int)SelectedTab;
            set => SetProperty(() => SelectedTab, (Tab)Enum.Parse(typeof(Tab), value.ToString()));
        }

        public virtual bool HasCustomForm { get; set; }

        public virtual bool IsCustomFormDirty { get; set; }

        public virtual string AssignedToAreaKey { get; set; }

        /// <summary>
        /// The area is marked dirty only after initialization, so area keys assigned while the
        /// document loads are not reported as user changes.
        /// </summary>
        public void OnAssignedToAreaKeyChanged()
        {
            if (IsInitialized) IsAreaDirty = true;
        }

        public virtual string AssignedFromAreaKey { get; set; }

        public void OnAssignedFromAreaKeyChanged()
        {
            if (IsInitialized) IsAreaDirty = true;
        }

        public virtual string AssignedElevatorInputDownstreamKey { get; set; }

        public virtual string AssignedElevatorOutputDownstreamKey { get; set; }

        public virtual string AssignedOverrideElevatorAccessLevelKey { get; set; }

        public virtual string AssignedOfflineOverrideElevatorAccessLevelKey { get; set; }

        /// <summary>
        /// The getter returns null for any item that is not an LE reader. The setter calls
        /// value.Value, so assigning null throws InvalidOperationException. Changing the type
        /// resets LockFunction to None, which also raises the lock-function flags, and refreshes
        /// the MS, MB and MD type flags.
        /// </summary>
        public SchlageLeReaderTypes? LeReaderType
        {
            get => (Item as LeReaderInfo)?.LeReaderType;
            set
            {
                if (Item is LeReaderInfo info) info.LeReaderType = value.Value;
                RaisePropertyChanged(() => LeReaderType);
                LockFunction = SchlageLockFunctions.None;
                RaisePropertyChanged(() => IsReaderTypeMS);
                RaisePropertyChanged(() => IsReaderTypeMB);
                RaisePropertyChanged(() => IsReaderTypeMD);
            }
        }

        /// <summary>
        /// AD400, AD300 and LE readers each have their own LockFunction field, and this property
        /// bridges all three. Other items read as None, and writes to them are ignored, although
        /// every notification below is still raised.
        /// </summary>
        public SchlageLockFunctions LockFunction
        {
            get
            {
                switch (Item)
                {
                    case Ad400ReaderInfo reader:
                        return reader.LockFunction;
                    case Ad300ReaderInfo reader:
                        return reader.LockFunction;
                    case LeReaderInfo reader:
                        return reader.LockFunction;
                    default:
                        return SchlageLockFunctions.None;
                }
            }
            set
            {
                switch (Item)
                {
                    case Ad400ReaderInfo reader:
                        reader.LockFunction = value;
                        break;
                    case Ad300ReaderInfo reader:
                        reader.LockFunction = value;
                        break;
                    case LeReaderInfo reader:
                        reader.LockFunction = value;
                        break;
                }

                // The Is* flags below are computed from LockFunction and have no notifications of
                // their own, so they are raised here.
                RaisePropertyChanged(() => LockFunction);
                RaisePropertyChanged(() => IsLockFunctionClassroom);
                RaisePropertyChanged(() => IsLockFunctionOffice);
                RaisePropertyChanged(() => IsLockFunctionPrivacy);
                RaisePropertyChanged(() => IsLockFunctionApartment);
            }
        }

        /// <summary>
        /// Only Aperio items store this value. Others read as None, and their writes are dropped
        /// apart from the notifications.
        /// </summary>
        public AperioLockFunctions AperioLockFunction
        {
            get => (Item as AperioReaderInfo)?.LockFunction ?? AperioLockFunctions.None;
            set
            {
                if (Item is AperioReaderInfo info) info.LockFunction = value;
                RaisePropertyChanged(() => AperioLockFunction);
                RaisePropertyChanged(() => IsAperioLockFunctionPrivacy);
            }
        }

        public bool IsLockFunctionClassroom
        {
            get => LockFunction == SchlageLockFunctions.Classroom;
        }

        /// <summary>
        /// True if the lock is set to 
        /// office/storeroom/dormitory MODE mode.
        /// </summary>
        public bool IsLockFunctionOffice
        {
            get => LockFunction == SchlageLockFunctions.Office;
        }

        public bool IsLockFunctionPrivacy
        {
            get => LockFunction == SchlageLockFunctions.Privacy;
        }

        public bool IsAperioLockFunctionPrivacy
        {
            get => AperioLockFunction == AperioLockFunctions.PrivacyOrBedroom;
        }

        public bool IsLockFunctionApartment
        {
            get => LockFunction == SchlageLockFunctions.Apartment;
        }

        /// <summary>
        /// The keypad type exists only on AD400 and AD300 items. Any other item reads as None.
        /// </summary>
        public SchlageKeypadTypes LockKeypadType
        {
            get
            {
                switch (Item)
                {
                    case Ad400ReaderInfo reader:
                        return reader.LockKeypadType;
                    case Ad300ReaderInfo reader:
                        return reader.LockKeypadType;
                    default:
                        return SchlageKeypadTypes.None;
                }
            }
            set
            {
                switch (Item)
                {
                    case Ad400ReaderInfo reader:
                        reader.LockKeypadType = value;
                        break;
                    case Ad300ReaderInfo reader:
                        reader.LockKeypadType = value;
                        break;
                }

                RaisePropertyChanged(() => LockKeypadType);
            }
        }

        /// <summary>
        /// OSDP-only. Non-OSDP items read as AssuranceProfile.None.
        /// </summary>
        public AssuranceProfile AssuranceProfile
        {
            get => (Item as OsdpReaderInfo)?.AssuranceProfile ?? AssuranceProfile.None;
            set
            {
                if (Item is OsdpReaderInfo info) info.AssuranceProfile = value;
                RaisePropertyChanged(() => AssuranceProfile);
            }
        }

        /// <summary>
        /// The item is written first because OnUseDefaultParametersChanged reads
        /// UseDefaultParameters back from the item.
        /// </summary>
        public bool UseDefaultParameters
        {
            get => (Item as OsdpReaderInfo)?.UseDefaultParameters ?? false;
            set
            {
                if (Item is OsdpReaderInfo info) info.UseDefaultParameters = value;
                OnUseDefaultParametersChanged();
                RaisePropertyChanged(() => UseDefaultParameters);
            }
        }

        /// <summary>
        /// With defaults on, the baud rate becomes Default and the address depends on the
        /// controller. For example, an Ep1501Info controller with SioIndex 2 gets address 1, while
        /// any other controller gets 0. The last line then copies the effective BaudRate onto the
        /// item, which must be an OsdpReaderInfo. That copy also persists Default for a saved
        /// reader whose stored rate is None.
        /// </summary>
        public void OnUseDefaultParametersChanged()
        {
            if (UseDefaultParameters)
            {
                BaudRate = OsdbBaudRates.Default;
                OsdpAddress = Controller is Ep1501Info && SioIndex > 0 ? 1 : 0;
            }

            (Item as OsdpReaderInfo).BaudRate = BaudRate;
        }

        public bool UseSecureChannel
        {
            get => (Item as OsdpReaderInfo)?.UseSecureChannel ?? false;
            set
            {
                if (Item is OsdpReaderInfo info) info.UseSecureChannel = value;
                RaisePropertyChanged(() => UseSecureChannel);
            }
        }

        public OsdbBaudRates BaudRate
        {
            get => GetBaudRate(Item);
            set
            {
                if (Item is OsdpReaderInfo info) info.BaudRate = value;
                RaisePropertyChanged(() => BaudRate);
            }
        }

        /// <summary>
        /// The result is based on the Item property, not on the item parameter.
        /// </summary>
        private OsdbBaudRates GetBaudRate(DorveviaReaderInfo item)
        {
            if (Item is OsdpReaderInfo)
            {
                // A reader without a key has not been saved yet; if its baud rate is unset it is
                // set to Default and also written to the item.
                if (string.IsNullOrEmpty(Item.Key) && (Item as OsdpReaderInfo).BaudRate == OsdbBaudRates.None)
                {
                    (Item as OsdpReaderInfo).BaudRate = OsdbBaudRates.Default;
                    return OsdbBaudRates.Default;
                }
                // A saved reader whose stored rate is None reports Default, but unlike the unsaved
                // case nothing is written back to the item.
                return (Item as OsdpReaderInfo).BaudRate != OsdbBaudRates.None ? (Item as OsdpReaderInfo).BaudRate : OsdbBaudRates.Default;
            }
            // Non-OSDP readers always report Default.
            return OsdbBaudRates.Default;
        }
        /// <summary>
        /// Reads as 0 for non-OSDP items. That value also serves as the default address when
        /// UseDefaultParameters is on and the controller is not an Ep1501Info with SioIndex above
        /// zero.
        /// </summary>
        public int OsdpAddress
        {
            get => (Item as OsdpReaderInfo)?.OsdpAddress ?? 0;
            set
            {
                if (Item is OsdpReaderInfo info) info.OsdpAddress = value;
                RaisePropertyChanged(() => OsdpAddress);
            }
        }

        /// <summary>
        /// The getter always reads the value from the OSDP item. SetProperty also records the value
        /// in the view model's own storage, and the last line copies it onto the item, which must
        /// be an OsdpReaderInfo here.
        /// </summary>
        public string SecondaryAddress
        {
            get => Item is OsdpReaderInfo info ? info.SecondaryAddress : string.Empty;
            set
            {
                SetProperty(() => SecondaryAddress, value);
                RaisePropertyChanged(() => SecondaryAddress);
                (Item as OsdpReaderInfo).SecondaryAddress = value;
            }
        }

        /// <summary>
        /// Maps to the OSDP item's VersionNumber. Non-OSDP items read as an empty string.
        /// </summary>
        public string OsdpVersion
        {
            get => Item is OsdpReaderInfo info ? info.VersionNumber : string.Empty;
            set
            {
                if (Item is OsdpReaderInfo info) info.VersionNumber = value;
                RaisePropertyChanged(() => OsdpVersion);
            }
        }

        /// <summary>
        /// All conversion flags default to true until something in the view model clears them.
        /// </summary>
        public virtual bool CanConvertToAd300 { get; set; } = true;

        public virtual bool CanConvertToAd400 { get; set; } = true;

        public virtual bool CanConvertToAperio { get; set; } = true;

        public virtual bool CanConvertToLe { get; set; } = true;

        public virtual bool CanConvertToDorvevia { get; set; } = true;

        public virtual bool CanConvertToNde { get; set; } = true;

        public virtual bool CanConvertToOsdp { get; set; } = true;

        #endregion

        #region Hide parts of form that is not related to Sio cards

        /// <summary>
        /// Hides the OSDP Reader Specifics
        /// </summary>
        public bool IsOsdpReaderHidden => Downstream != null && Downstream is not (Pim400Info or NdeGatewayInfo) 
                                          && Downstream is not (AperioHubInfo or AperioHub40Info or AperioHubGen5Info) 
                                          && Downstream is not Ad300_RsdInfo
                                          && Downstream is not FnNl4Info
                                          && Downstream is not MS_R8SInfo
                                          && Downstream is not MS_I8SInfo
                                          && Downstream is not Pw6K1OutInfo
                                          && Downstream is not Pw6K1InInfo
                                          && Downstream is not FnM510InInfo
                                          && Downstream is not Mr16OutInfo
                                          && Downstream is not Mr16InInfo
                                          && Downstream is not FnM516DoInfo
                                          && Downstream is not FnM516DorInfo;

        /// <summary>
        /// Hides the Reader Specifics
        /// </summary>
        public bool IsReaderHidden => Downstream != null && Downstream is not FnNl4Info
                                          && Downstream is not MS_R8SInfo
                                          && Downstream is not MS_I8SInfo
                                          && Downstream is not Pw6K1OutInfo
                                          && Downstream is not Pw6K1InInfo
                                          && Downstream is not FnM510InInfo
                                          && Downstream is not Mr16OutInfo
                                          && Downstream is not Mr16InInfo
                                          && Downstream is not FnM516DoInfo
                                          && Downstream is not FnM516DorInfo
                                          && Downstream is not Rim2EInfo;

        #endregion

        #region Camera/Video Details

        public virtual DelegateCommand RefreshCameraAssociationsCommand { get; set; }

        public virtual DelegateCommand RefreshViewAssociationsCommand { get; set; }

        /// <summary>
        /// Video management needs a licensed camera count above zero for the current folder and a
        /// reader that is not an alternative reader. The value is re-raised whenever a
        /// "LoadLicenses" message arrives.
        /// </summary>
        public virtual bool EnableVideoManagement
        {
            get
            {
                return GlobalContext.GetLicenseCameraCount(GlobalContext.CurrentFolder) > 0 && !AlternativeReader;
            }
        }

        #endregion

        #region ViewAssociations

        /// <summary>
        /// Only the reader section starts visible. The other section flags start false.
        /// </summary>
        public virtual bool ViewReader { get; set; } = true;

        public virtual bool ViewRex { get; set; }

        public virtual bool ViewContact { get; set; }

        public virtual bool ViewStrike { get; set; }

        public virtual bool ViewElevator { get; set; }

        public virtual bool ViewArea { get; set; }

        public virtual bool ViewModes { get; set; }

        #endregion

        #region Error handling

        private bool ElevatorHasError { get; set; }

        private bool AreaHasError { get; set; }

        private bool ContactHasErrors { get; set; }

        private bool StrikeHasErrors { get; set; }

        #endregion

        #region Http calls

        /// <summary>
        /// True only when the reader is added, the item is not itself an alternative reader, no
        /// AlternateReader is loaded and no object link has relation "Reader". Item.ObjectLinks is
        /// read here without a null check.
        /// </summary>
        public virtual bool IsAlternateReaderAdded => IsReaderAdded && !Item.AlternativeReader && AlternateReader == null && !Item.ObjectLinks.Any(x=>x.Relation=="Reader");

        /// <summary>
        /// Check if all needed peripherals have been added
        /// </summary>
        public virtual bool IsAllPeripheralsAdded => IsRexAdded && IsContactAdded && IsStrikeAdded && IsSlaveReaderAdded;

        /// <summary>
        /// Bind to if this reader should be a slave reader.
        /// </summary>
        public virtual bool IsSlaveReader { get; set; }



        /// <summary>
        /// Bind to if this reader should be a alternate reader.
        /// </summary>
        public virtual bool IsAlternateReader { get; set; }

        /// <summary>
        /// Version Number field for the keypad
        /// </summary>
        public string Version
        {
            // AD400 is tried before AD300. Any other item shows an empty string. The setter
            // discards assignments, so bindings always display the item's stored version.
            get => (Item as Ad400ReaderInfo)?.VersionNumber ?? (Item as Ad300ReaderInfo)?.VersionNumber ?? string.Empty;
            set
            {
            }
        }

        /// <summary>
        /// The value lives only in the view model's property storage and is not copied to Item by
        /// this setter.
        /// </summary>
        public virtual string LockID
        {
            get => GetProperty(() => LockID);
            set
            {
                SetProperty(() => LockID, value);
            }
        }

        /// <summary>
        /// The loading indicator shows while the document is active but has not finished
        /// initializing.
        /// </summary>
        public override bool ShowLoading
        {
            get
            {
                return IsActive && !IsInitialized;
            }
        }
        #endregion
    }
}
