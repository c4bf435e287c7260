/*
 * Exposes one reader item to a view as flags computed from the concrete types of Item and
 * Downstream, as pass-through properties stored through the base class's GetItemProperty and
 * SetItemProperty helpers, and as elevator-dispatch settings. Setting ElevatorType replaces
 * DestinationReaderSettings with a fresh object for that vendor, and assigning that object raises
 * change notifications for the matching vendor wrapper properties. Those wrappers read and write
 * fields on the current settings object and fall back to an empty string, false or zero when the
 * object is another vendor's or null. Because of this, ElevatorType must be chosen before vendor
 * fields are edited: a vendor setter called while another vendor's object is present changes
 * nothing. Renaming the reader also renames the linked Rex, Contact and Strike objects.
 */
using DevExpress.Mvvm.DataAnnotations;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using static Lanmerel.Keep.Windows.MainViewModel;

namespace Lanmerel.Keep.Windows
{
    public partial class ReaderViewModel : DocumentViewModel<DorveviaReaderInfo>, INotifyDataErrorInfo
    {
        private bool IsDorveviaReaderAccessMethodChanged;

        private bool IsAreaDirty;
        private bool isSubmitting = false;

        /// <summary>
        /// Plain auto-property with no change notification, so assigning it does not refresh the
        /// flags that test its type, such as IsDownstreamAH40, IsM5_2K, IsSharedModeEnabled and
        /// IsAC1Downstream.
        /// </summary>
        public DorveviaDownstreamInfo Downstream { get; set; }
                
        private IEnumerable<DownstreamInfo> Downstreams { get; set; }
        public DorveviaReaderInfo MasterReader { get; set; }

        public ControllerInfo Controller { get; set; }

        public HgProcedureInfo InactiveHgProcedure { get; set; }

        public ObservableCollection<string> ConnectedReadersIp { get; set; }

        /// <summary>
        /// Read-only label chosen from Item.AlternativeReader: true gives the alternate-reader
        /// text, false gives the secondary text.
        /// </summary>
        public string Type
        {
            get
            {
                if (Item.AlternativeReader)
                {
                    return Resources.Alternate_Reader;
                }
                else
                {
                    return Resources.Secondary;
                }
            }
            // The empty setter discards any value written through a two-way binding, so the label
            // always reflects Item.AlternativeReader.
            set { }
        }
        public override string CommonName
        {
            get { return GetItemProperty(() => CommonName); }
            // The new name is stored first so that the CommonName reads below return the new value
            // when building the derived names.
            set
            {
                SetItemProperty(() => CommonName, value);

                // Each linked object is checked for null separately, so a reader without a Rex,
                // contact or strike still renames whatever is present. For example, renaming to
                // "Lobby" sets Rex.CommonName to the Rex_for resource text followed by " Lobby".
                if (Rex != null)
                {
                    Rex.CommonName = $"{Resources.Rex_for} {CommonName}";
                }
                

                if (Contact != null)
                {
                    Contact.CommonName = $"{Resources.Door_Contact_for} {CommonName}";
                }
                

                if (Strike != null)
                {
                    Strike.CommonName = $"{Resources.Strike_for} {CommonName}";
                }
                
            }
        }

        public bool IsLinkingEnabled
        {
            // True for exactly four reader types; every other Item type, including Ad300, Aperio
            // and any base reader, gives false.
            get { return Item is Ad400ReaderInfo || Item is NdeReaderInfo || Item is OsdpReaderInfo || Item is LeReaderInfo; }

        }

        public bool IsAdReader
        {
            get { return Item is Ad400ReaderInfo || Item is Ad300ReaderInfo; }
        }

        public bool IsReaderTypeAperio
        {
            get { return Item is AperioReaderInfo; }
        }

        public bool IsDownstreamAH40
        {
            // True only when the reader is Aperio and its downstream is an AperioHub40; a null
            // Downstream gives false.
            get { return Item is AperioReaderInfo && Downstream != null && Downstream is AperioHub40Info; }
        }

        public bool CanChangeAddress
        {
            // Every reader type can change its address except Ad300.
            get { return !(Item is Ad300ReaderInfo); }

        }

        public bool IsLeReader
        {
            get { return Item is LeReaderInfo; }
        }

        public bool IsLeOrNdeReader
        {
            get { return Item is LeReaderInfo || Item is NdeReaderInfo; }
        }

        public bool IsM5_2K
        {
            // Requires both a reader that is neither LE nor NDE and a downstream of type FnM5_2K.
            // An LE reader on an FnM5_2K downstream gives false.
            get { return !IsLeOrNdeReader && Downstream is FnM5_2KInfo; }
        }

        public bool IsReaderTypeMS
        {
            // Compares LeReaderType with one of the Schlage LE reader types; the MB and MD checks
            // below follow the same pattern.
            get { return LeReaderType == SchlageLeReaderTypes.MS; }
        }

        public bool IsReaderTypeMB
        {
            get { return LeReaderType == SchlageLeReaderTypes.MB; }
        }

        public bool IsReaderTypeMD
        {
            get { return LeReaderType == SchlageLeReaderTypes.MD; }
        }

        public bool IsOsdpReader
        {
            get { return Item is OsdpReaderInfo; }
        }

        /// <summary>
        /// Combines the OSDP type test with IsSlaveReader, so a primary OSDP reader gives false.
        /// </summary>
        public bool IsSecondaryOsdpReader => Item is OsdpReaderInfo && IsSlaveReader;

        public bool IsSharedModeEnabled
        {
            get
            {
                // Only an OSDP reader whose downstream is an Mr52 reaches the series check; any
                // other reader type, any other downstream and a null Downstream all give false.
                if (Item is OsdpReaderInfo)
                {
                    var mr52 = Downstream as Mr52Info;

                    if (mr52 != null)
                    {
                        // The decision for an Mr52 is left to GlobalContext.IsSeries3, so shared
                        // mode follows the hardware series of the downstream panel.
                        return GlobalContext.IsSeries3(mr52);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// True for either AC-1 variant, plain or the P model.
        /// </summary>
        public bool IsAC1Downstream { get { return Downstream is Ac_1Info || Downstream is Ac_1PInfo; } }

        /// <summary>
        /// Any elevator type other than None allows floor assignment; this only controls whether
        /// the option is shown, while IsAssignElevatorFloorsEnable decides whether it can be used.
        /// </summary>
        public bool CanAssignElevatorFloors => (ElevatorType != DorveviaElevatorType.None);

        public bool IsAssignElevatorFloorsEnable
        {
            get
            {
                // An item with an empty or null Key never qualifies. With a Key, it is enough that
                // NumberOfFloors is positive; otherwise, for types other than WithFeedback and
                // NoFeedback, the global MaxElevatorFloors must be positive, and a null Settings
                // counts as 0. For example, Key "r1", 0 floors, OTIS type and a maximum of 16
                // gives true, while the same values with WithFeedback give false.
                return !string.IsNullOrEmpty(Item.Key)
                    && (NumberOfFloors > 0
                    ||
                    (ElevatorType != DorveviaElevatorType.WithFeedback && ElevatorType != DorveviaElevatorType.NoFeedback
                    && (Settings?.MaxElevatorFloors ?? 0) > 0));
            }
        }       

        /// <summary>
        /// Plain auto-property with no change notification; a view sees a new value only after it
        /// rebinds.
        /// </summary>
        public bool UseBackAndFrontView 
        { 
            get; 
            set; 
        }

        #region DeviceOEM Item properties

        /// <summary>
        /// The properties in this region pass straight through to the base class's item-property
        /// helpers and add no checks, ranges or side effects of their own.
        /// </summary>
        public int SioIndex
        {
            get { return GetItemProperty(() => SioIndex); }
            set { SetItemProperty(() => SioIndex, value); }
        }


        
        public int AntiPassbackTimeout
        {
            get { return GetItemProperty(() => AntiPassbackTimeout); }
            set { SetItemProperty(() => AntiPassbackTimeout, value); }
        }

        public DorveviaAntiPassbackTypes DorveviaAntiPassbackType
        {
            get { return GetItemProperty(() => DorveviaAntiPassbackType); }
            set { SetItemProperty(() => DorveviaAntiPassbackType, value); }
        }
        public bool AssumeDoorUsed
        {
            get { return GetItemProperty(() => AssumeDoorUsed); }
            set { SetItemProperty(() => AssumeDoorUsed, value); }
        }

        public bool TwoCardControl
        {
            get { return GetItemProperty(() => TwoCardControl); }
            set { SetItemProperty(() => TwoCardControl, value); }
        }

        public int DoorHeldTime
        {
            get { return GetItemProperty(() => DoorHeldTime); }
            set { SetItemProperty(() => DoorHeldTime, value); }
        }

        public int DoorPreHeldTime
        {
            get { return GetItemProperty(() => DoorPreHeldTime); }
            set { SetItemProperty(() => DoorPreHeldTime, value); }
        }

        public DorveviaElevatorType ElevatorType
        {
            get { return GetItemProperty(() => ElevatorType); }
            set
            {
                // The type is stored before the settings object is replaced, so any code reading
                // ElevatorType during the replacement already sees the new value.
                SetItemProperty(() => ElevatorType, value);

                // Every assignment builds a new settings object, even when the same type is chosen
                // again, so vendor fields entered earlier are dropped. None, WithFeedback,
                // NoFeedback and any other type clear the settings to null.
                if (value == DorveviaElevatorType.OTISDestinationDispatching)
                {
                    this.DestinationReaderSettings = new OtisDestinationReaderSettings();
                } else if (value == DorveviaElevatorType.Mitsubishi) {
                    // Mitsubishi is the only vendor whose new settings get a non-default value
                    // here: the verification location starts at the lobby.
                    this.DestinationReaderSettings = new MitsubishiDestinationReaderSettings() {
                        VerificationLocation = MitsubishiOpdcLocation.Lobby,
                    };
                }
                else if (value == DorveviaElevatorType.ThyssenKruppDispatching)
                {
                    this.DestinationReaderSettings = new ThyssenKruppDestinationReaderSettings();
                }
                else if (value == DorveviaElevatorType.KoneDestinationDispatching)
                {
                    this.DestinationReaderSettings = new KoneDestinationReaderSettings();
                }
                else
                {
                    this.DestinationReaderSettings = null;
                }
                // Called after the settings swap, so it runs with both the new type and its
                // matching settings object in place.
                OnElevatorTypeChanged();

                // These flags are computed from ElevatorType and have no backing storage, so a
                // bound view only re-reads them because of these explicit notifications.
                RaisePropertyChanged(() => IsOtisElevator);
                RaisePropertyChanged(() => IsKoneElevator);
                RaisePropertyChanged(() => IsMitsubishiElevator);
                RaisePropertyChanged(() => IsThyssenKruppElevator);
                RaisePropertyChanged(() => CanAssignElevatorFloors);
                RaisePropertyChanged(() => IsAssignElevatorFloorsEnable);
            }
        }

        /// <summary>
        /// Holds the vendor-specific object that every Otis, Mitsubishi, ThyssenKrupp and KONE
        /// wrapper property below reads and writes.
        /// </summary>
        public DestinationReaderSettings DestinationReaderSettings
        {
            get { return GetItemProperty(() => DestinationReaderSettings); }
            set
            {
                // After storing the object, only the wrapper properties for its vendor are
                // announced, so the bound fields reload values from the new object. A null value
                // announces none of them.
                SetItemProperty(() => DestinationReaderSettings, value);
                
                if(value is OtisDestinationReaderSettings)
                {
                    // The Otis branch announces IpAddress only; ElevatorModes and Descriptions are
                    // announced by the ElevatorModes setter.
                    RaisePropertyChanged(() => IpAddress);
                }
                else if (value is ThyssenKruppDestinationReaderSettings)
                {
                    RaisePropertyChanged(() => EsGroupId);
                    RaisePropertyChanged(() => LandingId);
                    RaisePropertyChanged(() => ObjectId);
                    RaisePropertyChanged(() => SleepMode);
                    RaisePropertyChanged(() => EnablePin);
                    RaisePropertyChanged(() => FrontSide);
                    RaisePropertyChanged(() => RearSide);
                }
                else if (value is KoneDestinationReaderSettings)
                {
                    RaisePropertyChanged(() => OperationTypes);
                    RaisePropertyChanged(() => KoneOperationId);
                    RaisePropertyChanged(() => KoneOperationNumber);
                    RaisePropertyChanged(() => KoneCallTypes);
                    RaisePropertyChanged(() => CallTypes);
                    RaisePropertyChanged(() => CallType);
                    RaisePropertyChanged(() => IsRCGIF);
                    RaisePropertyChanged(() => Timeout);
                }
                else if (value is MitsubishiDestinationReaderSettings)
                {
                    RaisePropertyChanged(() => SecurityAccessControllerID);
                    RaisePropertyChanged(() => OperationDisplayControllerID);
                    RaisePropertyChanged(() => OpdcFloorOffset);
                    RaisePropertyChanged(() => VerificationLocation);
                    RaisePropertyChanged(() => BoardingLocation);
                    RaisePropertyChanged(() => BoardingFloor);
                    RaisePropertyChanged(() => CardReaderID);
                }
            }
        }

        #region Otis Destination Reader Settings
        /// <summary>
        /// Exposes the Otis settings' DecIpAddress as text and gives an empty string when the
        /// settings belong to another vendor or are null.
        /// </summary>
        public string IpAddress
        {
            get
            {
                if(DestinationReaderSettings is OtisDestinationReaderSettings)
                {
                    return (DestinationReaderSettings as OtisDestinationReaderSettings).DecIpAddress;
                }
                return "";
            }
            set
            {
                // Writes are dropped without error when no Otis settings object is present, so no
                // notification is raised in that case.
                if (DestinationReaderSettings is OtisDestinationReaderSettings)
                {
                    (DestinationReaderSettings as OtisDestinationReaderSettings).DecIpAddress = value;
                    RaisePropertyChanged(() => IpAddress);
                }
                
            }
        }

        public OtisElevatorModes ElevatorModes
        {
            get {
                // Gives Mode1 as the default when there is no Otis settings object, so
                // Descriptions then shows the Mode 1 text.
                if(DestinationReaderSettings is OtisDestinationReaderSettings)
                {
                    return (DestinationReaderSettings as OtisDestinationReaderSettings).OtisElevatorMode;
                }
                return OtisElevatorModes.Mode1;
            }
            set {
                if (DestinationReaderSettings is OtisDestinationReaderSettings) {
                    (DestinationReaderSettings as OtisDestinationReaderSettings).OtisElevatorMode = value;
                    // Descriptions is derived from the mode, so it is announced together with the
                    // mode itself.
                    RaisePropertyChanged(() => Descriptions);
                    RaisePropertyChanged(() => ElevatorModes);
                }
             
            }
        }
        public string Descriptions { 
            get
            {
                // Maps each of the four Otis modes to its resource text; any other enum value
                // gives an empty string.
                switch (ElevatorModes)
                {
                    case OtisElevatorModes.Mode1:
                        return Resources.Otis_Mode_1;
                    case OtisElevatorModes.Mode2:
                        return Resources.Otis_Mode_2;
                    case OtisElevatorModes.Mode3:
                        return Resources.Otis_Mode_3;
                    case OtisElevatorModes.Mode4:
                        return Resources.Otis_Mode_4;
                    default:
                        return "";
                }
            }
        }
        #endregion

        public bool IsOtisElevator
        {
            get
            {
                // Derived from ElevatorType alone, not from the settings object; the ElevatorType
                // setter raises its change notification.
                return ElevatorType == DorveviaElevatorType.OTISDestinationDispatching;
            }
        }

        #region Mitsubishi Destination Reader Settings
        public bool IsMitsubishiElevator
        {
            get
            {
                return ElevatorType == DorveviaElevatorType.Mitsubishi;
            }
        }

        public virtual ushort SecurityAccessControllerID
        {
            get {
                // The Mitsubishi wrappers share one pattern: read from the settings when they are
                // Mitsubishi, otherwise return 0. Setters do nothing and raise no notification
                // when the settings belong to another vendor.
                if(DestinationReaderSettings is MitsubishiDestinationReaderSettings mitsubishiReader)
                {
                    return mitsubishiReader.SecurityAccessControllerID;
                }
                return 0;
            }
            set {
                if (DestinationReaderSettings is MitsubishiDestinationReaderSettings mitsubishiReader)
                {
                    mitsubishiReader.SecurityAccessControllerID = value;
                    RaisePropertyChanged(() => SecurityAccessControllerID);
                }
            }
        }

        public virtual ushort OperationDisplayControllerID
        {
            get
            {
                if (DestinationReaderSettings is MitsubishiDestinationReaderSettings mitsubishiReader)
                {
                    return mitsubishiReader.OperationDisplayControllerID;
                }
                // A zero is returned when there are no Mitsubishi settings, which a view cannot
                // tell apart from a stored 0.
                return 0;
            }
            set
            {
                if (DestinationReaderSettings is MitsubishiDestinationReaderSettings mitsubishiReader)
                {
                    mitsubishiReader.OperationDisplayControllerID = value;
                    RaisePropertyChanged(() => OperationDisplayControllerID);
                }
            }
        }

        /// <summary>
        /// Signed unlike its neighbours, so the floor offset can be negative.
        /// </summary>
        public virtual short OpdcFloorOffset
        {
            get
            {
                if (DestinationReaderSettings is MitsubishiDestinationReaderSettings mitsubishiReader)
                {
                    return mitsubishiReader.OpdcFloorOffset;
                }
                return 0;
            }
            set
            {
                if (DestinationReaderSettings is MitsubishiDestinationReaderSettings mitsubishiReader)
                {
                    mitsubishiReader.OpdcFloorOffset = value;
                    RaisePropertyChanged(() => OpdcFloorOffset);
                }
            }
        }

        public virtual MitsubishiOpdcLocation VerificationLocation
        {
            get
            {
                if (DestinationReaderSettings is MitsubishiDestinationReaderSettings mitsubishiReader)
                {
                    return mitsubishiReader.VerificationLocation;
                }
                // For this enum property the fallback 0 is the enum's zero value, which is not
                // necessarily the Lobby default that a new Mitsubishi settings object gets.
                return 0;
            }
            set
            {
                if (DestinationReaderSettings is MitsubishiDestinationReaderSettings mitsubishiReader)
                {
                    mitsubishiReader.VerificationLocation = value;
                    RaisePropertyChanged(() => VerificationLocation);
                }
            }
        }

        public virtual MitsubishiFloorDefaultType BoardingLocation
        {
            get
            {
                if (DestinationReaderSettings is MitsubishiDestinationReaderSettings mitsubishiReader)
                {
                    return mitsubishiReader.BoardingLocation;
                }
                // Like VerificationLocation, the fallback is the enum's zero value.
                return 0;
            }
            set
            {
                if (DestinationReaderSettings is MitsubishiDestinationReaderSettings mitsubishiReader)
                {
                    mitsubishiReader.BoardingLocation = value;
                    RaisePropertyChanged(() => BoardingLocation);
                }
            }
        }

        public virtual ushort BoardingFloor
        {
            get
            {
                if (DestinationReaderSettings is MitsubishiDestinationReaderSettings mitsubishiReader)
                {
                    return mitsubishiReader.BoardingFloor;
                }
                return 0;
            }
            set
            {
                if (DestinationReaderSettings is MitsubishiDestinationReaderSettings mitsubishiReader)
                {
                    mitsubishiReader.BoardingFloor = value;
                    RaisePropertyChanged(() => BoardingFloor);
                }
            }
        }
        public virtual ushort CardReaderID
        {
            get
            {
                if (DestinationReaderSettings is MitsubishiDestinationReaderSettings mitsubishiReader)
                {
                    return mitsubishiReader.CardReaderID;
                }
                // The card reader ID uses the same zero fallback and no-op setter as the other
                // Mitsubishi fields.
                return 0;
            }
            set
            {
                if (DestinationReaderSettings is MitsubishiDestinationReaderSettings mitsubishiReader)
                {
                    mitsubishiReader.CardReaderID = value;
                    RaisePropertyChanged(() => CardReaderID);
                }
            }
        }
        #endregion

        #region ThyssenKrup Destination Reader Settings
        public bool IsThyssenKruppElevator
        {
            get
            {
                // Like the other vendor flags, it compares ElevatorType only and is refreshed by
                // the ElevatorType setter.
                return ElevatorType == DorveviaElevatorType.ThyssenKruppDispatching;
            }
        }
        public string EsGroupId
        {
            get
            {
                if(DestinationReaderSettings is ThyssenKruppDestinationReaderSettings)
                {
                    // The integer is shown as text through ToString, and the getter gives an empty
                    // string when there are no ThyssenKrupp settings.
                    return (DestinationReaderSettings as ThyssenKruppDestinationReaderSettings).EsGroup_Id.ToString();
                }
                return "";
            }
            set
            {
                if (DestinationReaderSettings is ThyssenKruppDestinationReaderSettings)
                {
                    (DestinationReaderSettings as ThyssenKruppDestinationReaderSettings).EsGroup_Id = int.Parse(value);
                    RaisePropertyChanged(() => EsGroupId);
                }
            }
        }

        public string LandingId
        {
            get
            {
                if (DestinationReaderSettings is ThyssenKruppDestinationReaderSettings)
                {
                    return (DestinationReaderSettings as ThyssenKruppDestinationReaderSettings).Landing_Id.ToString();
                }
                return "";
            }
            set
            {
                if (DestinationReaderSettings is ThyssenKruppDestinationReaderSettings)
                {
                    (DestinationReaderSettings as ThyssenKruppDestinationReaderSettings).Landing_Id = int.Parse(value);
                    RaisePropertyChanged(() => LandingId);
                }
            }
        }

        public string ObjectId
        {
            get
            {
                if (DestinationReaderSettings is ThyssenKruppDestinationReaderSettings)
                {
                    return (DestinationReaderSettings as ThyssenKruppDestinationReaderSettings).Object_Id.ToString();
                }
                return "";
            }
            set
            {
                if (DestinationReaderSettings is ThyssenKruppDestinationReaderSettings)
                {
                    (DestinationReaderSettings as ThyssenKruppDestinationReaderSettings).Object_Id = int.Parse(value);
                    RaisePropertyChanged(() => ObjectId);
                }
            }
        }

        public bool FrontSide
        {
            get
            {
                if(DestinationReaderSettings is ThyssenKruppDestinationReaderSettings)
                {
                    // The ThyssenKrupp boolean flags fall back to false when there are no
                    // ThyssenKrupp settings, and their setters do nothing in that case.
                    return (DestinationReaderSettings as ThyssenKruppDestinationReaderSettings).FrontSide;
                }
                return false;
            }
            set
            {
                if (DestinationReaderSettings is ThyssenKruppDestinationReaderSettings)
                {
                    (DestinationReaderSettings as ThyssenKruppDestinationReaderSettings).FrontSide = value;
                    // Front and rear side are stored as separate flags, and nothing here stops
                    // both from being set or both from being cleared.
                    RaisePropertyChanged(() => FrontSide);
                }
            }
        }

        public bool RearSide
        {
            get
            {
                if (DestinationReaderSettings is ThyssenKruppDestinationReaderSettings)
                {
                    return (DestinationReaderSettings as ThyssenKruppDestinationReaderSettings).RearSide;
                }
                return false;
            }
            set
            {
                if (DestinationReaderSettings is ThyssenKruppDestinationReaderSettings)
                {
                    (DestinationReaderSettings as ThyssenKruppDestinationReaderSettings).RearSide = value;
                    RaisePropertyChanged(() => RearSide);
                }
            }
        }

        public bool SleepMode
        {
            get
            {
                if (DestinationReaderSettings is ThyssenKruppDestinationReaderSettings)
                {
                    // The view-facing name SleepMode maps to the settings field EnableSleepMode.
                    return (DestinationReaderSettings as ThyssenKruppDestinationReaderSettings).EnableSleepMode;
                }
                return false;
            }
            set
            {
                if (DestinationReaderSettings is ThyssenKruppDestinationReaderSettings)
                {
                    (DestinationReaderSettings as ThyssenKruppDestinationReaderSettings).EnableSleepMode = value;
                    RaisePropertyChanged(() => SleepMode);
                }
            }
        }

        public bool EnablePin
        {
            get
            {
                if (DestinationReaderSettings is ThyssenKruppDestinationReaderSettings)
                {
                    // The view-facing name EnablePin maps to the settings field EnablePinEntry.
                    return (DestinationReaderSettings as ThyssenKruppDestinationReaderSettings).EnablePinEntry;
                }
                return false;
            }
            set
            {
                if (DestinationReaderSettings is ThyssenKruppDestinationReaderSettings)
                {
                    (DestinationReaderSettings as ThyssenKruppDestinationReaderSettings).EnablePinEntry = value;
                    RaisePropertyChanged(() => EnablePin);
                }
            }
        }
        #endregion


        #region KONE Destination Reader Settings
        public bool IsKoneElevator
        {
            get
            {
                // Only the type flag is in this region; choosing the KONE type creates
                // KoneDestinationReaderSettings, and assigning it announces the KONE operation,
                // call type and timeout properties.
                return ElevatorType == DorveviaElevatorType.KoneDestinationDispatching;
            }
        }
        #endregion
        #endregion
    }
}
