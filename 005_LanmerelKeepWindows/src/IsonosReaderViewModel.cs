/*
 * Edits one Isonas controller record as a document view model. It loads the folder's card formats
 * and schedules and the reader and downstream objects that reference the controller, checks the
 * form on save, then adds or updates the controller on the server and brings its name, tags and
 * schedule and card-format links in line. RefreshRequired messages through the default Messenger
 * keep the tree and open documents in step: this editor sends them after its own changes and
 * reloads itself when card formats, schedules or a settings copy change. CopySettings pushes
 * chosen setting groups to other controllers sharing one of its tags, and the door commands
 * publish command events with the loaded reader as source. No validation error shows before a save
 * attempt, because every check in GetErrors is gated on IsSubmitting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Document view model for a <see cref="IsonasRCInfo" /> instance.
    /// </summary>
    public class IsonosReaderViewModel : DocumentViewModel<IsonasRCInfo>, INotifyDataErrorInfo
    {
        #region Properties

        /// <summary>
        /// ViewController and ViewSecondaryInfo pick which pane is shown. Initialize turns
        /// ViewController on at load, and a failed save turns one of them on to lead the user to
        /// the failing field. Changes to both, and to SecondryViewHasError, are kept out of the
        /// base OnPropertyChanged handling.
        /// </summary>
        public virtual bool ViewSecondaryInfo { get; set; }
        /// <summary>
        /// Set as a side effect of the range checks in GetErrors and cleared at the start of each
        /// save; Saving reads it to choose the secondary pane. Being a non-virtual auto-property,
        /// it gets no change notification from the POCO proxy.
        /// </summary>
        public bool SecondryViewHasError { get; set; }
        public virtual bool ViewController { get; set; }
        /// <summary>
        /// True once the item has a server key, which first happens when Saving replaces Item with
        /// the server's copy after an add. The getter is computed and has no setter, so Saving must
        /// raise its change notice by hand.
        /// </summary>
        public virtual bool IsReaderAdded => Item.Key != null;
        /// <summary>
        /// Checked in two ways on save: GetErrors matches its format against the controller type,
        /// and ValidateMacAddress asks the server whether it is available for this controller's
        /// key.
        /// </summary>
        public virtual string MacAddress { get => GetItemProperty(() => MacAddress); set => SetItemProperty(() => MacAddress, value); }
        /// <summary>
        /// CardFormat and the three schedule properties hold the objects chosen for the item's
        /// links. LoadCardFormats and LoadSchedules fill them from the item's ObjectLinks, Saving
        /// assigns or removes links to match them, and CopySettings can push them to other
        /// controllers.
        /// </summary>
        public virtual CardFormatInfo CardFormat { get; set; }
        public virtual ScheduleInfo AutoUnlock { get; set; }
        public virtual ScheduleInfo BadgeUnlock { get; set; }
        public virtual ScheduleInfo DualAuthentication { get; set; }
        /// <summary>
        /// Reader and Downstream are the objects that reference this controller under the
        /// Controller relation, filled by LoadReaderAndDownstream. They are non-virtual, so the
        /// proxy adds no notifications and Saving raises theirs by hand after reloading. Every door
        /// command uses Reader as the event source.
        /// </summary>
        public IsonasReaderInfo Reader { get; set; }
        public IsonasDownstreamInfo Downstream { get; set; }
        public virtual string TimeZone { get => GetItemProperty(() => TimeZone); set => SetItemProperty(() => TimeZone, value); }
        public virtual ushort? OemCode { get => GetItemProperty(() => OemCode); set => SetItemProperty(() => OemCode, value); }
        public virtual string EncryptionKey { get => GetItemProperty(() => EncryptionKey); set => SetItemProperty(() => EncryptionKey, value); }
        /// <summary>
        /// Unlike its neighbours, this value lives in the view model's own property store rather
        /// than going through the item helpers. Initialize sets it from the controller's runtime
        /// type name with Info removed, e.g. IsonasIPBridge2Info gives IsonasIPBridge2.
        /// </summary>
        public virtual string Type { get => GetProperty(() => Type); set => SetProperty(() => Type, value); }
        public virtual int KeypadBacklightTimeout { get => GetItemProperty(() => KeypadBacklightTimeout); set => SetItemProperty(() => KeypadBacklightTimeout, value); }
        public virtual IsonasExternalWiegandSetting? ExternalWiegandSetting { get => GetItemProperty(() => ExternalWiegandSetting); set => SetItemProperty(() => ExternalWiegandSetting, value); }
        public virtual IsonasBeepType? BeepTypeOnAccept { get => GetItemProperty(() => BeepTypeOnAccept); set => SetItemProperty(() => BeepTypeOnAccept, value); }
        public virtual IsonasDualAuthenticationMode? DualAuthenticationMode { get => GetItemProperty(() => DualAuthenticationMode); set => SetItemProperty(() => DualAuthenticationMode, value); }
        public virtual IsonasKeypadMode? KeypadMode { get => GetItemProperty(() => KeypadMode); set => SetItemProperty(() => KeypadMode, value); }
        public virtual IsonasHidType? HidType { get => GetItemProperty(() => HidType); set => SetItemProperty(() => HidType, value); }
        public virtual bool? EncryptionEnabled { get => GetItemProperty(() => EncryptionEnabled); set => SetItemProperty(() => EncryptionEnabled, value); }
        public virtual bool? RelayDeactivateOnTamper { get => GetItemProperty(() => RelayDeactivateOnTamper); set => SetItemProperty(() => RelayDeactivateOnTamper, value); }
        public virtual bool? RexStatusOnly { get => GetItemProperty(() => RexStatusOnly); set => SetItemProperty(() => RexStatusOnly, value); }
        public virtual bool? AuxInputStatusOnly { get => GetItemProperty(() => AuxInputStatusOnly); set => SetItemProperty(() => AuxInputStatusOnly, value); }
        public virtual bool? DposStatusOnly { get => GetItemProperty(() => DposStatusOnly); set => SetItemProperty(() => DposStatusOnly, value); }
        public virtual bool? Ttl1Reversed { get => GetItemProperty(() => Ttl1Reversed); set => SetItemProperty(() => Ttl1Reversed, value); }
        public virtual bool? Ttl2Reversed { get => GetItemProperty(() => Ttl2Reversed); set => SetItemProperty(() => Ttl2Reversed, value); }
        public virtual bool? Ttl1RelayAssociate { get => GetItemProperty(() => Ttl1RelayAssociate); set => SetItemProperty(() => Ttl1RelayAssociate, value); }
        public virtual bool? Ttl2RelayAssociate { get => GetItemProperty(() => Ttl2RelayAssociate); set => SetItemProperty(() => Ttl2RelayAssociate, value); }
        public virtual bool? LocalAlarmOnRex { get => GetItemProperty(() => LocalAlarmOnRex); set => SetItemProperty(() => LocalAlarmOnRex, value); }
        public virtual bool? LocalAlarmOnForcedAndHeld { get => GetItemProperty(() => LocalAlarmOnForcedAndHeld); set => SetItemProperty(() => LocalAlarmOnForcedAndHeld, value); }
        public virtual bool? LocalAlarmOnTamper { get => GetItemProperty(() => LocalAlarmOnTamper); set => SetItemProperty(() => LocalAlarmOnTamper, value); }
        public virtual bool? BeepOnRex { get => GetItemProperty(() => BeepOnRex); set => SetItemProperty(() => BeepOnRex, value); }
        public virtual bool? BeepOnTamper { get => GetItemProperty(() => BeepOnTamper); set => SetItemProperty(() => BeepOnTamper, value); }
        public virtual bool? BeepOnReject { get => GetItemProperty(() => BeepOnReject); set => SetItemProperty(() => BeepOnReject, value); }
        public virtual byte? DoorRelayTime { get => GetItemProperty(() => DoorRelayTime); set => SetItemProperty(() => DoorRelayTime, value); }
        public virtual bool? CommandedKeypadDisabled { get => GetItemProperty(() => CommandedKeypadDisabled); set => SetItemProperty(() => CommandedKeypadDisabled, value); }
        public virtual byte? AdaUnlockTime { get => GetItemProperty(() => AdaUnlockTime); set => SetItemProperty(() => AdaUnlockTime, value); }
        public virtual byte? DualAuthenticationTimeout { get => GetItemProperty(() => DualAuthenticationTimeout); set => SetItemProperty(() => DualAuthenticationTimeout, value); }
        public virtual bool? AuxRexLedDisable { get => GetItemProperty(() => AuxRexLedDisable); set => SetItemProperty(() => AuxRexLedDisable, value); }
        public virtual bool? LockOnClose { get => GetItemProperty(() => LockOnClose); set => SetItemProperty(() => LockOnClose, value); }
        public virtual bool? LockOnOpen { get => GetItemProperty(() => LockOnOpen); set => SetItemProperty(() => LockOnOpen, value); }
        public virtual bool? StandaloneAsync { get => GetItemProperty(() => StandaloneAsync); set => SetItemProperty(() => StandaloneAsync, value); }
        public virtual bool? FailSecure { get => GetItemProperty(() => FailSecure); set => SetItemProperty(() => FailSecure, value); }
        public virtual bool? EofEnabled { get => GetItemProperty(() => EofEnabled); set => SetItemProperty(() => EofEnabled, value); }
        public virtual bool? NetworkAsync { get => GetItemProperty(() => NetworkAsync); set => SetItemProperty(() => NetworkAsync, value); }
        public virtual bool AcceptFirstKeypress { get => GetItemProperty(() => AcceptFirstKeypress); set => SetItemProperty(() => AcceptFirstKeypress, value); }
        public virtual bool KeypadBacklightAlwaysOn { get => GetItemProperty(() => KeypadBacklightAlwaysOn); set => SetItemProperty(() => KeypadBacklightAlwaysOn, value); }
        public virtual bool? FixedPinLength { get => GetItemProperty(() => FixedPinLength); set => SetItemProperty(() => FixedPinLength, value); }
        public virtual bool? LockIsolatorCode { get => GetItemProperty(() => LockIsolatorCode); set => SetItemProperty(() => LockIsolatorCode, value); }
        public virtual bool? UseRexAsAuxInput { get => GetItemProperty(() => UseRexAsAuxInput); set => SetItemProperty(() => UseRexAsAuxInput, value); }
        /// <summary>
        /// PinLength and PinTimeout are plain bytes and are copied as they are by the PIN Settings
        /// group in SynchronizeSettings, while FixedPinLength there must hold a value.
        /// </summary>
        public virtual byte PinLength { get => GetItemProperty(() => PinLength); set => SetItemProperty(() => PinLength, value); }
        public virtual byte PinTimeout { get => GetItemProperty(() => PinTimeout); set => SetItemProperty(() => PinTimeout, value); }
        public virtual byte? PinStartChar1 { get => GetItemProperty(() => PinStartChar1); set => SetItemProperty(() => PinStartChar1, value); }
        public virtual byte? PinStartChar2 { get => GetItemProperty(() => PinStartChar2); set => SetItemProperty(() => PinStartChar2, value); }
        public virtual byte? PinEndChar1 { get => GetItemProperty(() => PinEndChar1); set => SetItemProperty(() => PinEndChar1, value); }
        public virtual byte? PinEndChar2 { get => GetItemProperty(() => PinEndChar2); set => SetItemProperty(() => PinEndChar2, value); }
        /// <summary>
        /// These last properties are non-virtual, so the POCO proxy adds no change notifications
        /// for them, though they still use the item helpers. The lockdown ones form the Lockdown
        /// Settings group and KeypadBacklightDisabled belongs to the Keypad Settings group in
        /// SynchronizeSettings.
        /// </summary>
        public bool IsDisabled { get => GetItemProperty(() => IsDisabled); set => SetItemProperty(() => IsDisabled, value); }
        public bool? LockdownEnabledInStandalone { get => GetItemProperty(() => LockdownEnabledInStandalone); set => SetItemProperty(() => LockdownEnabledInStandalone, value); }
        public bool? CardDisabledInLockdown { get => GetItemProperty(() => CardDisabledInLockdown); set => SetItemProperty(() => CardDisabledInLockdown, value); }
        public bool? RexDisabledInLockdown { get => GetItemProperty(() => RexDisabledInLockdown); set => SetItemProperty(() => RexDisabledInLockdown, value); }
        public bool? AuxDisabledInLockdown { get => GetItemProperty(() => AuxDisabledInLockdown); set => SetItemProperty(() => AuxDisabledInLockdown, value); }
        public bool? KeypadBacklightDisabled { get => GetItemProperty(() => KeypadBacklightDisabled); set => SetItemProperty(() => KeypadBacklightDisabled, value); }

        /// <summary>
        /// WPF pack URI for the controller icon inside this assembly's Images/16 folder; Initialize
        /// turns it into the document's caption image.
        /// </summary>
        public string ControlerGlyphPath => "pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/controller.png";
        /// <summary>
        /// Controllers in the folder that share at least one tag with this item, sorted by common
        /// name. CopySettings rebuilds it before opening the dialog and again after the user
        /// confirms, so the copy works on the server's latest data.
        /// </summary>
        IEnumerable<IsonasRCInfo> taggedReaders { get; set; } = new ObservableCollection<IsonasRCInfo>();
        /// <summary>
        /// Both lists are replaced wholesale by LoadCardFormats and LoadSchedules. Saving looks up
        /// the previously linked object in them when a link has to be removed, so they must be
        /// loaded before a save that clears a link.
        /// </summary>
        public virtual ObservableCollection<CardFormatInfo> CardFormats { get; set; } = new ObservableCollection<CardFormatInfo>();
        public virtual ObservableCollection<ScheduleInfo> Schedules { get; set; } = new ObservableCollection<ScheduleInfo>();

        /// <summary>
        /// Backing field for IsSubmitting. It starts false, which keeps GetErrors silent while the
        /// user is still filling in the form.
        /// </summary>
        bool isSubmitting;

        /// <summary>
        /// Setting it re-raises change notices for every property that GetErrors checks, the name,
        /// the MAC and the nine numeric fields, so bound controls fetch their errors again and show
        /// them at once rather than after each field next changes.
        /// </summary>
        public bool IsSubmitting
        {
            get
            {
                return isSubmitting;
            }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => MacAddress);
                RaisePropertyChanged(() => DoorRelayTime);
                RaisePropertyChanged(() => AdaUnlockTime);
                RaisePropertyChanged(() => DualAuthenticationTimeout);
                RaisePropertyChanged(() => PinLength);
                RaisePropertyChanged(() => PinTimeout);
                RaisePropertyChanged(() => PinStartChar1);
                RaisePropertyChanged(() => PinStartChar2);
                RaisePropertyChanged(() => PinEndChar1);
                RaisePropertyChanged(() => PinEndChar2);
            }
        }

        /// <summary>
        /// Maps each localized label to a time zone string in POSIX TZ form: zone name, offset west
        /// of UTC, then optional daylight name and switch rules. E.g. EST5EDT,M3.2.0/2,M11.1.0/2 is
        /// five hours behind UTC, with daylight time from the second Sunday of March to the first
        /// Sunday of November, switching at 02:00; UTC-1 is one hour ahead of UTC. The initializer
        /// adds entries one at a time, so two equal labels would throw ArgumentException when the
        /// view model is built.
        /// </summary>
        public virtual Dictionary<string, string> TimeZones { get; set; } = new Dictionary<string, string>
        {
            {Resources.UTC_12_00_Baker_Island_Intl_Date_Line_West, "UTC12" },
            { Resources.UTC_11_00_Midway_Islands_Samoa_Niue, "UTC11" },
            { Resources.UTC_10_00_Cook_Islands, "UTC10" },
            { Resources.UTC_10_00_Hawaii, "HST10" },
            { Resources.UTC_10_00_Hawaii_Aleutian, "HAST10HADT,M3.2.0/2,M11.1.0/2" },
            { Resources.UTC_09_30_Marquesas_Islands, "UTC9:30" },
            { Resources.UTC_09_00_Gambier_Islands, "UTC9" },
            { Resources.UTC_09_00_Alaska, "AKST9AKDT,M3.2.0/2,M11.1.0/2" },
            { Resources.UTC_08_00_Pitcairn_Islands, "UTC8" },
            { Resources.UTC_08_00_Pacific_Time, "PST8PDT,M3.2.0/2,M11.1.0/2" },
            { Resources.UTC_07_00_Arizona, "UTC7" },
            { Resources.UTC_07_00_Mountain_Time, "MST7MDT,M3.2.0/2,M11.1.0/2" },
            { Resources.UTC_06_00_Belize_Costa_Rica_Easter_Island, "UTC6" },
            { Resources.UTC_06_00_Mexico, "CST6CDT,M4.1.0/2,M10.5.0/2" },
            { Resources.UTC_06_00_Central_Time, "CST6CDT,M3.2.0/2,M11.1.0/2" },
            { Resources.UTC_06_00_Saskatchewan, "CST6" },
            { Resources.UTC_05_00_Colombia_Panama, "UTC5" },
            { Resources.UTC_05_00_Eastern_Time, "EST5EDT,M3.2.0/2,M11.1.0/2" },
            { Resources.UTC_04_30_Venezuela, "VET4:30" },
            { Resources.UTC_04_00_Aruba_Bermuda_Guyana_Puerto_Rico, "UTC4" },
            { Resources.UTC_04_00_Bolivia, "BOT4" },
            { Resources.UTC_04_00_Atlantic_Time, "AST4ADT,M3.2.0/2,M11.1.0/2" },
            { Resources.UTC_04_00_Brazil_West_Amazonas, "AMT4" },
            { Resources.UTC_04_00_Brazil_West_Cuiaba, "AMT4AMST,M10.3.0/0,M2.3.0/0" },
            { Resources.UTC_03_30_Newfoundland, "NST3:30NDT,M3.2.0/0:01,M11.1.0/0:01" },
            { Resources.UTC_03_00_French_Guiana_Suriname, "UTC3" },
            { Resources.UTC_03_00_Greenland_Central_Godthab, "WGT3WGST,M3.5.6/22,M10.5.6/23" },
            { Resources.UTC_03_00_Brazil_East_Bahia, "BRT3" },
            { Resources.UTC_03_00_Brazil_East_Rio_de_Janeiro, "BRT3BRST,M10.3.0/0,M2.3.0/0" },
            { Resources.UTC_02_00_Mid_Atlantic, "UTC2" },
            { Resources.UTC_02_00_Brazil_Fernando_de_Noronha, "FNT2" },
            { Resources.UTC_01_00_Cape_Verde, "UTC1" },
            { Resources.UTC_01_00_Azores, "AZOT1AZOST,M3.5.0/0,M10.5.0/1" },
            { Resources.UTC_01_00_Greenland_East_Scoresbysund, "EGT1EGST,M3.5.0/0,M10.5.0/1" },
            { Resources.UTC_Coordinated_Universal_Time, "UTC0" },
            { Resources.UTC_England, "GMT0BST,M3.5.0/1,M10.5.0/2" },
            { Resources.UTC_01_00_Algeria_Angola_Nigeria, "UTC-1" },
            { Resources.UTC_01_00_France_Germany_Italy_Poland_Sweden, "CET-1CEST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_02_00_Congo_South_Africa, "UTC-2" },
            { Resources.UTC_02_00_Finland_Greece_Latvia_Turkey_Ukraine, "EET-2EEST,M3.5.0/3,M10.5.0/4" },
            { Resources.UTC_02_00_Russia_Zone_1_Kaliningrad, "EET-2EEST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_03_00_Iraq_Kuwait, "UTC-3" },
            { Resources.UTC_03_00_Jordan, "EET-3EEST,M3.5.5/0,M10.5.5/1" },
            { Resources.UTC_03_00_Russia_Zone_2_Moscow, "MSK-3MSD,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_03_30_Iran, "IRST-3:30" },
            { Resources.UTC_04_00_Gulf_States_UAE, "UTC-4" },
            { Resources.UTC_04_00_Armenia, "AMT-4AMST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_04_00_Russia_Zone_3_Samara, "SAMT-4SAMST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_04_30_Afghanistan, "AFT-4:30" },
            { Resources.UTC_05_00_Maldives_Pakistan, "UTC-5" },
            { Resources.UTC_05_00_Russia_Zone_4_Yekaterinburg, "YEKT-5YEKST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_05_30_Bombay_Calcutta_Madras_New_Delhi_Sri_Lanka, "UTC-5:30" },
            { Resources.UTC_05_45_Nepal, "NPT-5:45" },
            { Resources.UTC_06_00_Bangladesh_Bhutan, "UTC-6" },
            { Resources.UTC_06_00_Russia_Zone_5_Novosibirsk, "NOVT-6NOVST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_06_30_Cocos_Islands_Myanmar, "UTC-6:30" },
            { Resources.UTC_07_00_Indonesia_West_Sumatra_Thailand_Vietnam, "UTC-7" },
            { Resources.UTC_07_00_Russia_Zone_6_Krasnoyarsk, "KRAT-7KRAST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_08_00_Indonesia_Central_Bali_Malaysia_Singapore, "UTC-8" },
            { Resources.UTC_08_00_China_Hong_Kong_Mongolia_Taiwan, "CST-8" },
            { Resources.UTC_08_00_Australia_Western_Western_Australia, "AWST-8" },
            { Resources.UTC_08_00_Russia_Zone_7_Irkutsk, "IRKT-8IRKST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_09_00_Indonesia_East_Papua_Japan_Korea, "UTC-9" },
            { Resources.UTC_09_00_Russia_Zone_8_Yakutsk, "YAKT-9YAKST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_09_30_Australia_Central_Northern_Territory, "ACST-9:30" },
            { Resources.UTC_09_30_Australia_Central_South_Australia, "ACST-9:30ACDT,M10.1.0/2,M4.1.0/3" },
            { Resources.UTC_10_00_Guam_Micronesia_West_Papua_New_Guinea, "UTC-10" },
            { Resources.UTC_10_00_Russia_Zone_9_Vladivostok, "VLAT-10VLAST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_10_00_Australia_Eastern_New_South_Wales, "AEST-10AEDT,M10.1.0/2,M4.1.0/3" },
            { Resources.UTC_10_00_Australia_Eastern_Queensland, "AEST-10" },
            { Resources.UTC_10_30_Lord_Howe_Island, "LHST-10:30LHDT-11,M10.1.0/2,M4.1.0/2" },
            { Resources.UTC_11_00_Micronesia_West_Solomon_Islands_Vanuatu, "UTC-11" },
            { Resources.UTC_11_00_Russia_Zone_10_Magadan, "MAGT-11MAGST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_11_30_Norfolk_Island, "NFT-11:30" },
            { Resources.UTC_12_00_Fiji_Marshall_Islands_Intl_Date_Line_East, "UTC-12" },
            { Resources.UTC_12_00_Russia_Zone_11_Kamchatka, "PETT-12PETST,M3.5.0/2,M10.5.0/3" },
            { Resources.UTC_12_00_New_Zealand, "NZST-12NZDT,M9.5.0/2,M4.1.0/3" },
            { Resources.UTC_12_45_Chatham_Island, "CHAST-12:45CHADT,M9.5.0/2,M4.1.0/3" },
            { Resources.UTC_13_00_Tonga_Phoenix_Islands, "UTC-13" },
            { Resources.UTC_14_00_Christmas_Island, "UTC-14" },
        };

        /// <summary>
        /// Only ValidateMacAddress lowers this, from the server's answer, and Saving raises it back
        /// to true before each check. GetErrors reports an unavailable MAC only while submitting.
        /// </summary>
        bool IsMacAddressAvailable { get; set; } = true;

        #endregion

        #region Constructors & Factory

        /// <summary>
        /// Constructs an instance of the <see cref="IsonosReaderViewModel" /> class.
        /// </summary>
        public IsonosReaderViewModel(IsonasRCInfo item)
            : base(item)
        {
            // Subscribes this instance to RefreshRequired messages. Each branch saves the dirty
            // state, reloads, and sets IsDirty back to false if the editor was clean before, so a
            // reload on its own never leaves a clean document marked as changed.
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                bool alreadyDirty;
                // A card format was added or changed elsewhere: the list and the linked format are
                // reloaded, then CardFormat is announced so the selector picks up the new
                // instance.
                if (x.ForType == typeof(CardFormatInfo))
                {
                    alreadyDirty = IsDirty;
                    await LoadCardFormats();
                    RaisePropertyChanged(() => CardFormat);
                    if (!alreadyDirty)
                    {
                        IsDirty = false;
                    }
                }
                else if (x.ForType == typeof(ScheduleInfo))
                {
                    alreadyDirty = IsDirty;
                    await LoadSchedules();
                    RaisePropertyChanged(() => AutoUnlock);
                    RaisePropertyChanged(() => BadgeUnlock);
                    RaisePropertyChanged(() => DualAuthentication);
                    if (!alreadyDirty)
                    {
                        IsDirty = false;
                    }
                }
                else if (x.Action == "Settings Copy" && IsInitialized)
                {
                    // Another reader's copy may have changed this reader's settings on the server,
                    // so the item is reloaded; if the user had unsaved edits, Save then runs, writing
                    // the open state, reloaded fields included, back to the server.
                    alreadyDirty = IsDirty;
                    await LoadItem();
                    await Initialize();
                    if (!alreadyDirty)
                    {
                        IsDirty = false;
                    }
                    else
                    {
                        Save();
                    }
                }
            });
        }

        /// <summary>
        /// Builds an editor for a new controller. The concrete type is created through its
        /// parameterless constructor and must be an IsonasRCInfo, otherwise the cast throws.
        /// ViewModelSource.Create returns the DevExpress POCO proxy that adds change notification
        /// to virtual properties. The awaited completed task only keeps the async signature; the
        /// work itself is synchronous.
        /// </summary>
        public static async Task<IsonosReaderViewModel> Create(FolderInfo folder, Type controllerType)
        {
            var readerViewModel = ViewModelSource.Create(() => new IsonosReaderViewModel((IsonasRCInfo)Activator.CreateInstance(controllerType)));

            // For a new controller Folder is set only here, and Saving, the loaders and every sent
            // message read Folder.
            readerViewModel.Initialize(folder, controllerType);

            await Task.CompletedTask;

            return readerViewModel;
        }

        /// <summary>
        /// Opens an existing controller. Folder is set in the initializer and again by Initialize,
        /// and the type name comes from the item's runtime type.
        /// </summary>
        public static async Task<IsonosReaderViewModel> Create(FolderInfo folder, IsonasRCInfo item)
        {
            var readerViewModel = ViewModelSource.Create(() => new IsonosReaderViewModel(item) { Folder = folder });

            readerViewModel.Initialize(folder, item.GetType());

            await Task.CompletedTask;

            return readerViewModel;
        }

        #endregion

        #region Mac Validation

        /// <summary>
        /// Stores the server's availability answer for this MAC and key, which GetErrors then
        /// reports. An empty MAC skips the server call and sets IsDisabled to true instead, so a
        /// controller saved without a MAC is marked disabled.
        /// </summary>
        async Task ValidateMacAddress()
        {
            if (!string.IsNullOrEmpty(MacAddress))
            {
                IsMacAddressAvailable = (await GlobalContext.Client.ValidateMacAddress(MacAddress, Key)).IsAvailable;
            }

            else
            {
                IsDisabled = true;
            }
        }

        /// <summary>
        /// Pushes this editor's name and tags to the reader and downstream sub-devices. A null Tags
        /// value removes all tags from them. New tags are added whenever this editor has at least
        /// one tag. Errors are logged and not rethrown, so the save carries on.
        /// </summary>
        public async Task SyncNameAndTags()
        {
            try
            {
                // Set when the reader or the downstream object needed a rename, so one message at
                // the end covers both.
                bool nameChange = false;
                //SyncForReader
                if (Reader != null)
                {
                    // The reader's name follows the editor's CommonName; only a difference
                    // triggers the server call.
                    if (Reader.CommonName != CommonName)
                    {
                        nameChange = true;
                        await GlobalContext.Client.SetCommonName(Reader, CommonName);
                    }
                    //remove all the tags 
                    if (Tags == null)
                    {
                        if (Reader.Tags.Length >= 1) // documents always have tags, even if it is empty.
                        {
                            foreach (var val in Reader.Tags.OfType<string>())
                            {
                                await GlobalContext.Client.RemoveTagAsync(Reader, val);
                            }
                        }
                    }
                    else if (Tags != null && Tags.Count() > 0) // exist so add the new tags and remove the stale ones
                    {
                        if (Reader.Tags.ToList() != Tags.Select(x => (string)x).ToList())
                        {
                            // Adds each editor tag the reader lacks, then removes each reader tag
                            // the editor lacks. E.g. editor {A, B} and reader {B, C}: A is added,
                            // C removed, B left alone. An empty but non-null Tags matches neither
                            // branch above, so the reader keeps its tags in that case.
                            foreach (var val in Tags)
                            {
                                if (!Reader.Tags.OfType<string>().Contains(val.ToString()))
                                {
                                    await GlobalContext.Client.AddTagAsync(Reader, val.ToString());
                                }
                            }
                            foreach (var val in Reader.Tags.OfType<string>())
                            {
                                if (!Tags.OfType<string>().Contains(val))
                                {
                                    await GlobalContext.Client.RemoveTagAsync(Reader, val);
                                }
                            }
                        }
                    }
                }

                //SyncForDownstream
                if (Downstream != null)
                {
                    // The downstream object follows the same rename and tag rules as the reader,
                    // measured against its own current tags.
                    if (Downstream.CommonName != CommonName)
                    {
                        nameChange = true;
                        await GlobalContext.Client.SetCommonName(Downstream, CommonName);
                    }
                    //remove all the tags 
                    if (Tags == null)
                    {
                        if (Downstream.Tags.Length >= 1) // documents always have tags, even if it is empty.
                        {
                            foreach (var val in Downstream.Tags.OfType<string>())
                            {
                                await GlobalContext.Client.RemoveTagAsync(Downstream, val);
                            }
                        }
                    }
                    else if (Tags != null && Tags.Count() > 0) // exist so add the new tags and remove the stale ones
                    {
                        if (Downstream.Tags.ToList() != Tags.Select(x => (string)x).ToList())
                        {
                            foreach (var val in Tags)
                            {
                                if (!Downstream.Tags.ToList().Contains(val.ToString()))
                                {
                                    await GlobalContext.Client.AddTagAsync(Downstream, val.ToString());
                                }
                            }
                            foreach (var val in Downstream.Tags.OfType<string>())
                            {
                                if (!Tags.OfType<string>().Contains(val))
                                {
                                    await GlobalContext.Client.RemoveTagAsync(Downstream, val);
                                }
                            }
                        }
                    }
                }

                // Only a rename is announced, with the IsonasNameChange action and this
                // controller's key; tag changes send no message.
                if (nameChange)
                {
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(ControllerInfo),
                        ItemKey = Key,
                        Action = "IsonasNameChange"
                    });
                }

            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(IsonosReaderViewModel), nameof(SyncNameAndTags));
            }

        }
        #endregion

        #region Commands
        /// <summary>
        /// Save pipeline: check the MAC with the server, switch IsSubmitting on so GetErrors
        /// reports, and stop on any error. When dirty, the controller is added or updated, its name
        /// and tags are synced and its four links brought in line. Any save without errors, dirty
        /// or not, ends by refreshing the tree, reloading reader and downstream, asking for a
        /// license reload and clearing IsDirty.
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                IsMacAddressAvailable = true;
                await ValidateMacAddress();
                // Cleared before HasErrors runs below, so only this attempt's checks decide which
                // pane a failure opens.
                SecondryViewHasError = false;
                IsSubmitting = true;
                if (!HasErrors)
                {
                    if (IsDirty)
                    {
                        // An empty Href means the controller was never stored, so it is added to
                        // the folder. The server's returned copy replaces Item, giving it the key
                        // and links that the steps below need.
                        if (string.IsNullOrEmpty(Href))
                        {
                            // The ControllerInfo view of the item is sent and the result is cast
                            // back to IsonasRCInfo, which throws if the server returns another
                            // controller type.
                            var x = await GlobalContext.Client.AddControllerAsync(Folder, (ControllerInfo)Item);
                            Item = (IsonasRCInfo)x;
                            RaisePropertyChanged(() => IsReaderAdded);
                            // Reload the Tenant License 
                            Messenger.Default.Send(new RefreshRequired
                            {
                                FolderKey = Folder.Key,
                                Action = "ReloadLicense",
                                ForType = typeof(InstanceInfo)
                            });
                        }
                        else
                        {
                            // An update sends Item as it stands and does not replace it, so the
                            // ObjectLinks read below are those loaded before this save.
                            await GlobalContext.Client.UpdateControllerAsync(Item);
                        }

                        // On a first save Reader and Downstream are still null, because they are
                        // fetched only once the controller has a key, so nothing is synced until a
                        // later save.
                        await SyncNameAndTags();

                        if (Item.Key != null)
                        {
                            // Reads the current links as relation and key pairs; a null
                            // ObjectLinks counts as no links. Each relation below takes the first
                            // matching key, or null when that link is absent.
                            var links = (Item.ObjectLinks ?? new ObjectLinkItem[] { }).Select(z => (z.Relation, z.LinkedObjectKey)); // Get all the links
                            var auto = links.Where(x => x.Relation == "AutoUnlock").Select(y => y.LinkedObjectKey).FirstOrDefault(); // Get the ScheduleKey
                            var badge = links.Where(x => x.Relation == "BadgeUnlock").Select(y => y.LinkedObjectKey).FirstOrDefault();
                            var dual = links.Where(x => x.Relation == "DualAuthentication").Select(y => y.LinkedObjectKey).FirstOrDefault();
                            var card = links.Where(x => x.Relation == "CardFormat").Select(y => y.LinkedObjectKey).FirstOrDefault();

                            // Each of the four relations follows one rule: a chosen object is
                            // assigned under its relation whatever the current link is; with
                            // nothing chosen but a link present, the linked object is looked up in
                            // the loaded list and removed; with neither, nothing is sent.
                            if (AutoUnlock != null && auto != null && auto != AutoUnlock.Key)
                            {
                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, AutoUnlock, "AutoUnlock");
                            }
                            else if (AutoUnlock != null)
                            {
                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, AutoUnlock, "AutoUnlock");
                            }
                            else if (AutoUnlock == null && auto != null)
                            {
                                var autoOld = auto; // Load the scheduling using the schedule key
                                // SingleOrDefault throws if two loaded schedules share the key;
                                // the outer catch then reports it and the remaining links are not
                                // processed.
                                var sch = Schedules.SingleOrDefault(x => x.Key == autoOld);
                                await GlobalContext.Client.RemoveConnectedObjectAsync(Item, sch, "AutoUnlock");
                            }

                            if (BadgeUnlock != null && badge != null && badge != BadgeUnlock.Key)
                            {
                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, BadgeUnlock, "BadgeUnlock");
                            }
                            else if (BadgeUnlock != null)
                            {
                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, BadgeUnlock, "BadgeUnlock");
                            }
                            else if (BadgeUnlock == null && badge != null)
                            {
                                var badgeOld = badge;
                                var sch = Schedules.SingleOrDefault(x => x.Key == badgeOld);
                                await GlobalContext.Client.RemoveConnectedObjectAsync(Item, sch, "BadgeUnlock");
                            }

                            if (DualAuthentication != null && dual != null && dual != DualAuthentication.Key)
                            {
                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, DualAuthentication, "DualAuthentication");
                            }
                            else if (DualAuthentication != null)
                            {
                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, DualAuthentication, "DualAuthentication");
                            }
                            else if (DualAuthentication == null && dual != null)
                            {
                                var dualOld = dual;
                                var sch = Schedules.SingleOrDefault(x => x.Key == dualOld);
                                await GlobalContext.Client.RemoveConnectedObjectAsync(Item, sch, "DualAuthentication");
                            }

                            if (CardFormat != null && card != null && card != CardFormat.Key)
                            {
                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, CardFormat, "CardFormat");
                            }
                            else if (CardFormat != null)
                            {
                                await GlobalContext.Client.AssignConnectedObjectAsync(Item, CardFormat, "CardFormat");
                            }
                            else if (CardFormat == null && card != null)
                            {
                                var cardOld = card;
                                var sch = CardFormats.SingleOrDefault(x => x.Key == cardOld);
                                await GlobalContext.Client.RemoveConnectedObjectAsync(Item, sch, "CardFormat");
                            }
                        }
                    }
                    // Publish refresh required for tree refresh.
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(ControllerInfo),
                        ItemKey = Item.Key,
                        CommonName = Item.CommonName
                    });

                    // reload to get updated links 
                    await LoadReaderAndDownstream();
                    // The reload picks up the reader and downstream that now reference the
                    // controller; being non-virtual, they need these manual notices for the view
                    // to refresh.
                    RaisePropertyChanged(() => Reader);
                    RaisePropertyChanged(() => Downstream);
                    // This message carries only an action, no folder or type, so every listener
                    // that handles ReloadIsonasLicense reacts.
                    Messenger.Default.Send(new RefreshRequired { Action = "ReloadIsonasLicense" });
                    IsDirty = false;
                }
                else
                {
                    // Errors stop the save and the pane holding the failing field is shown: a
                    // flagged range error opens the secondary pane, while a name or MAC error
                    // falls back to the controller pane.
                    if (SecondryViewHasError)
                    {
                        ViewSecondaryInfo = true;
                    }
                    else
                    {
                        ViewController = true; ;
                    }
                }
            }
            catch (FailedOutcomeException ex)
            {
                // Rejections reported as FailedOutcomeException go to DisplayError; any other
                // exception is logged and the text HandleException returns is shown in a message
                // box.
                GlobalContext.DisplayError(nameof(IsonosReaderViewModel), nameof(Saving), ex);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IsonosReaderViewModel), nameof(Saving)), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Saving is allowed when there are changes (IsDirty or any change tracker), no save or
        /// delete is running, and the user holds the matching permission: create for a controller
        /// without a key, update for one with a key. Because &amp;&amp; binds before ||, a new
        /// controller with create granted and update denied can still be saved.
        /// </summary>
        public override bool CanSave()
        {
            return ((IsDirty || ChangeTrackers.Any()) && !IsSaving && !IsDeleting && (Key == null && GlobalContext.HasCreatePermission("Controller") || (Key != null && GlobalContext.HasUpdatePermission("Controller"))));
        }

        /// <summary>
        /// Copies chosen setting groups from this controller to other controllers sharing one of
        /// its tags. It needs a stored controller with at least one tag and create or update
        /// permission, otherwise the no-reader-tagged message is shown. After the user confirms,
        /// targets are fetched again, each chosen group is applied by SynchronizeSettings, and each
        /// target is written with UpdateControllerAsync.
        /// </summary>
        public async Task CopySettings()
        {
            try
            {
                // Item.Tags?.Length is null when there are no tags, and null >= 1 is false, so an
                // untagged controller ends at the message in the final else.
                if (Item.Tags?.Length >= 1 && Key != null)
                {
                    if (GlobalContext.HasCreatePermission("Controller") || GlobalContext.HasUpdatePermission("Controller"))
                    {
                        IEnumerable<ControllerInfo> controllers;
                        controllers = await GlobalContext.Client.GetControllersAsync(Folder);
                        // Keeps Isonas controllers whose tags intersect this item's. When the
                        // stored copy of this controller keeps its tags it matches itself, which
                        // is why a count of one or less below is treated as having no other tagged
                        // controller.
                        taggedReaders = controllers.OfType<IsonasRCInfo>().Where(x => x.Tags.ToList().Intersect(Item.Tags.ToList()).Any()).Select(y => y).ToList().OrderBy(p => p.CommonName);
                        if (taggedReaders != null && taggedReaders.Any())
                        {
                            if (taggedReaders.Count() <= 1)
                            {
                                // The notice for taggedReaders is wrapped in the same
                                // save-and-restore of IsDirty used by the message handler, so it
                                // cannot mark a clean document as changed.
                                var y = IsDirty;
                                RaisePropertyChanged(() => taggedReaders);
                                if (!y)
                                {
                                    IsDirty = false;
                                }

                                DXMessageBox.Show(Resources.Copy_Setting_no_reader_tagged, Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                return;
                            }
                            else
                            {
                                // Candidates exclude this controller by key. The eleven setting
                                // groups are offered sorted by their localized names, and items
                                // and selectedSettings start empty.
                                var associations = new ObservableCollection<AssociationViewModel>(taggedReaders.Where(y => y.Key != Item.Key).Select(x => new AssociationViewModel(x, true)));
                                var items = new ObservableCollection<AssociationViewModel>();
                                var settings = new ObservableCollection<string>(new[] {
                        Resources.Card_Format,
                        Resources.Schedules,
                        Resources.PIN_Settings,
                        Resources.Network_Settings,
                        Resources.Relay_Settings,
                        Resources.Transitor_Layer_Settings,
                        Resources.Alarm_Settings,
                        Resources.Lockdown_Settings,
                        Resources.Keypad_Settings,
                        Resources.Beep_Settings,
                        Resources.Access_Settings
                    }.Select(x => x).OrderBy(y => y));
                                var selectedSettings = new ObservableCollection<string>();
                                var message = Resources.Copy_Settings_Message;

                                var copySettingsItemViewModel = CopySettingsViewModel.ShowDialog(associations, items, settings, selectedSettings, message);
                                // Only an Ok result continues; any other button ends the copy
                                // quietly.
                                if (copySettingsItemViewModel.ButtonResult == PromptButtons.Ok)
                                {
                                    // Fetched again after the dialog so each update starts from
                                    // the server's latest copy rather than the one read before the
                                    // user chose.
                                    controllers = await GlobalContext.Client.GetControllersAsync(Folder);
                                    taggedReaders = controllers.OfType<IsonasRCInfo>().Where(x => x.Tags.ToList().Intersect(Item.Tags.ToList()).Any()).Select(y => y).ToList().OrderBy(p => p.CommonName);
                                    var toChange = copySettingsItemViewModel.Items.Where(x => x.IsSelected).ToList();
                                    // Group names come back as the settings' CommonName, and
                                    // SynchronizeSettings matches them against fixed English
                                    // literals; a name matching none throws
                                    // ArgumentOutOfRangeException, which the per-group catch below
                                    // logs.
                                    var changesList = copySettingsItemViewModel.Settings.Where(x => x.IsSelected).Select(y => y.CommonName).ToList();

                                    // At least one target and one group must be chosen; otherwise
                                    // the copy error is shown and nothing is sent.
                                    if (toChange.Count() > 0 && changesList.Count() > 0)
                                    {
                                        // IsSaving stays true across the whole batch, which keeps
                                        // CanSave false while copying.
                                        IsSaving = true;
                                        foreach (var batchAssignmentItem in toChange)
                                        {
                                            // A selected target missing from the fresh list, e.g.
                                            // deleted in the meantime, is skipped.
                                            var controller = taggedReaders.Where(x => x.Key == batchAssignmentItem.Key).FirstOrDefault();
                                            try
                                            {

                                                if (controller != null)
                                                {
                                                    foreach (var setting in changesList)
                                                    {
                                                        // Each group is tried on its own: a failure is
                                                        // logged and the remaining groups for the same
                                                        // target still run.
                                                        try
                                                        {
                                                            await SynchronizeSettings(setting, controller);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            GlobalContext.HandleException(ex, nameof(IsonosReaderViewModel), nameof(SynchronizeSettings));
                                                        }
                                                    }
                                                    // Written once per target after all groups, carrying
                                                    // the field groups; Card Format and Schedules
                                                    // already went to the server through their own link
                                                    // calls.
                                                    await GlobalContext.Client.UpdateControllerAsync(controller);
                                                }
                                            }
                                            catch (FailedOutcomeException ex)
                                            {
                                                // A rejected update is shown and the loop goes on to
                                                // the next target.
                                                GlobalContext.DisplayError(nameof(IsonosReaderViewModel), nameof(Saving), ex);
                                            }
                                        }
                                        // Publish refresh required for tree refresh.
                                        Messenger.Default.Send(new RefreshRequired
                                        {
                                            FolderKey = Folder.Key,
                                            ForType = typeof(ControllerInfo),
                                            ItemKey = Item.Key,
                                            CommonName = Item.CommonName,
                                            Action = "Settings Copy"
                                        });
                                        // The Settings Copy message above is what makes open
                                        // editors reload, through the handler registered in the
                                        // constructor.
                                        DXMessageBox.Show(Resources.Copy_Settings_Complete, Resources.Completed, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                        IsDirty = false;
                                        IsSaving = false;
                                    }
                                    else
                                    {
                                        DXMessageBox.Show(Resources.Copy_Setting_Error, Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                        IsSaving = false;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        DXMessageBox.Show(Resources.Copy_Setting_no_reader_tagged, Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    }
                }
                else
                {
                    DXMessageBox.Show(Resources.Copy_Setting_no_reader_tagged, Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IsonosReaderViewModel), nameof(CopySettings)), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                // IsSaving is reset here as well, so a failure part-way through the batch leaves
                // CanSave usable again.
                IsSaving = false;
            }
        }

        /// <summary>
        /// Applies one setting group from this editor to another controller. Card Format and
        /// Schedules call the server at once and announce the change; every other group only
        /// assigns fields on the given object, which the caller writes afterwards. Nullable source
        /// values are read with .Value, so a null one throws InvalidOperationException and the
        /// fields assigned before it in that group stay changed.
        /// </summary>
        public async Task SynchronizeSettings(string setting, IsonasRCInfo controller)
        {
            switch (setting)
            {
                case "Card Format":
                    // Links the target to this editor's current card format, then asks listeners
                    // in this folder to refresh card-format data for the target's key.
                    await GlobalContext.Client.AssignConnectedObjectAsync(controller, CardFormat, "CardFormat");
                    // Publish refresh required for tree refresh.
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(CardFormatInfo),
                        ItemKey = controller.Key,
                        CommonName = controller.CommonName
                    });
                    break;
                case "Schedules":
                    // Only schedules chosen in this editor are assigned; a schedule the target
                    // holds under a relation this editor leaves empty stays linked.
                    await AssignSchedule(controller);
                    // Publish refresh required for tree refresh.
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(ScheduleInfo),
                        ItemKey = controller.Key,
                        CommonName = controller.CommonName
                    });
                    break;
                case "PIN Settings":
                    // FixedPinLength must hold a value, while the start and end characters are
                    // copied even when null.
                    controller.FixedPinLength = FixedPinLength.Value;
                    controller.PinLength = PinLength;
                    controller.PinTimeout = PinTimeout;
                    controller.PinStartChar1 = PinStartChar1;
                    controller.PinStartChar2 = PinStartChar2;
                    controller.PinEndChar1 = PinEndChar1;
                    controller.PinEndChar2 = PinEndChar2;
                    break;
                case "Keypad Settings":
                    controller.AcceptFirstKeypress = AcceptFirstKeypress;
                    controller.KeypadBacklightAlwaysOn = KeypadBacklightAlwaysOn;
                    // KeypadBacklightDisabled must hold a value; the other three keypad fields are
                    // non-nullable here.
                    controller.KeypadBacklightDisabled = KeypadBacklightDisabled.Value;
                    controller.KeypadBacklightTimeout = KeypadBacklightTimeout;
                    break;
                case "Network Settings":
                    controller.StandaloneAsync = StandaloneAsync.Value;
                    controller.EofEnabled = EofEnabled.Value;
                    controller.NetworkAsync = NetworkAsync.Value;
                    break;
                case "Alarm Settings":
                    controller.LocalAlarmOnTamper = LocalAlarmOnTamper.Value;
                    controller.LocalAlarmOnRex = LocalAlarmOnRex.Value;
                    controller.LocalAlarmOnForcedAndHeld = LocalAlarmOnForcedAndHeld.Value;
                    break;
                case "Relay Settings":
                    controller.RelayDeactivateOnTamper = RelayDeactivateOnTamper.Value;
                    controller.RexStatusOnly = RexStatusOnly.Value;
                    controller.AuxInputStatusOnly = AuxInputStatusOnly.Value;
                    controller.DposStatusOnly = DposStatusOnly.Value;
                    controller.UseRexAsAuxInput = UseRexAsAuxInput.Value;
                    // DoorRelayTime is copied as a nullable value, unlike the flags above it,
                    // which must hold values.
                    controller.DoorRelayTime = DoorRelayTime;
                    break;
                case "Transitor Layer Settings":
                    controller.Ttl1RelayAssociate = Ttl1RelayAssociate.Value;
                    controller.Ttl2RelayAssociate = Ttl2RelayAssociate.Value;
                    controller.Ttl1Reversed = Ttl1Reversed.Value;
                    controller.Ttl2Reversed = Ttl2Reversed.Value;
                    break;
                case "Lockdown Settings":
                    controller.LockdownEnabledInStandalone = LockdownEnabledInStandalone.Value;
                    controller.CardDisabledInLockdown = CardDisabledInLockdown.Value;
                    controller.RexDisabledInLockdown = RexDisabledInLockdown.Value;
                    controller.AuxDisabledInLockdown = AuxDisabledInLockdown.Value;
                    break;
                case "Beep Settings":
                    controller.BeepOnRex = BeepOnRex.Value;
                    controller.BeepOnTamper = BeepOnTamper.Value;
                    controller.BeepOnReject = BeepOnReject.Value;
                    // BeepTypeOnAccept is copied as nullable; the three beep flags must hold
                    // values.
                    controller.BeepTypeOnAccept = BeepTypeOnAccept;
                    break;
                case "Access Settings":
                    controller.LockOnClose = LockOnClose.Value;
                    controller.LockOnOpen = LockOnOpen.Value;
                    controller.AdaUnlockTime = AdaUnlockTime;
                    controller.DualAuthenticationMode = DualAuthenticationMode;
                    controller.DualAuthenticationTimeout = DualAuthenticationTimeout;
                    break;
                default:
                    // Any name outside these literals, a localized text that differs from them
                    // included, ends up here.
                    throw new ArgumentOutOfRangeException(nameof(setting));
            }
        }

        #endregion

        /// <summary>
        /// Change notices for the three view-switching flags bypass the base handler; every other
        /// change goes to it. A CommonName change also renames the tab caption, falling back to the
        /// new-controller text when the name is blank or whitespace.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ViewController) && e.PropertyName != nameof(ViewSecondaryInfo) && e.PropertyName != nameof(SecondryViewHasError))
                base.OnPropertyChanged(sender, e);
            if (e.PropertyName == nameof(CommonName))
            {
                Caption = (!string.IsNullOrWhiteSpace(CommonName)) ? CommonName : Resources.New_Controller;
            }
        }

        /// <summary>
        /// Loads in a fixed order: card formats, then schedules, then reader and downstream. While
        /// IsInitialized is false the loaders rethrow, so a failure here shows an error and closes
        /// the document rather than leaving it half loaded.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                ViewController = true;
                await LoadCardFormats();
                await LoadSchedules();
                await LoadReaderAndDownstream();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IsonosReaderViewModel), nameof(Initialize)), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                Close();
            }
        }

        /// <summary>
        /// Assigns each schedule chosen in this editor to the target under the same relation name
        /// and skips unchosen ones. The first failure is logged and ends the method, so relations
        /// after it are not assigned.
        /// </summary>
        private async Task AssignSchedule(IsonasRCInfo taggedReader)
        {
            try
            {
                if (AutoUnlock != null)
                {
                    await GlobalContext.Client.AssignConnectedObjectAsync(taggedReader, AutoUnlock, "AutoUnlock");
                }
                if (BadgeUnlock != null)
                {
                    await GlobalContext.Client.AssignConnectedObjectAsync(taggedReader, BadgeUnlock, "BadgeUnlock");
                }
                if (DualAuthentication != null)
                {
                    await GlobalContext.Client.AssignConnectedObjectAsync(taggedReader, DualAuthentication, "DualAuthentication");
                }
            }
            catch (Exception ex)
            {
                GlobalContext.HandleException(ex, nameof(IsonosReaderViewModel), nameof(AssignSchedule));
            }
        }

        /// <summary>
        /// Fetches the folder's card formats, replaces the list and selects the one the item links
        /// under CardFormat. Without such a link the previous selection stays; with a link to a key
        /// missing from the list, CardFormat becomes null. SingleOrDefault throws if the item holds
        /// two CardFormat links.
        /// </summary>
        private async Task LoadCardFormats()
        {
            try
            {
                var cardFormat = await GlobalContext.Client.GetCardFormatsAsync(Folder);
                CardFormats = new ObservableCollection<CardFormatInfo>(cardFormat);

                if (Item != null && Item.ObjectLinks != null)
                {
                    var ol = Item.ObjectLinks.SingleOrDefault(x => x.Relation == "CardFormat");

                    if (ol != null)
                    {
                        CardFormat = CardFormats.SingleOrDefault(x => x.Key == ol.LinkedObjectKey);
                    }
                }
            }

            catch (Exception ex)
            {
                // Rethrown during the first load so Initialize can close the document; once
                // initialized, as on a refresh message, the error is only logged and the old
                // selection stays.
                if (!IsInitialized)
                {
                    throw ex;
                }
                else
                {
                    GlobalContext.HandleException(ex, nameof(ControllerViewModel), nameof(LoadCardFormats));
                }
            }
        }

        /// <summary>
        /// Same pattern for the three schedule relations. Each takes the first key for its
        /// relation, while the schedule lookup uses SingleOrDefault and throws if two loaded
        /// schedules share a key; the catch follows the same first-load rule as LoadCardFormats.
        /// </summary>
        private async Task LoadSchedules()
        {
            try
            {
                var Schedule = await GlobalContext.Client.GetSchedulesAsync(Folder);
                Schedules = new ObservableCollection<ScheduleInfo>(Schedule);

                if (Item != null && Item.ObjectLinks != null)
                {
                    var links = Item.ObjectLinks.Select(z => (z.Relation, z.LinkedObjectKey)); //Get all the links from the controller
                    var auto = links.Where(x => x.Relation == "AutoUnlock").Select(y => y.LinkedObjectKey).FirstOrDefault();
                    var badge = links.Where(x => x.Relation == "BadgeUnlock").Select(y => y.LinkedObjectKey).FirstOrDefault();
                    var dual = links.Where(x => x.Relation == "DualAuthentication").Select(y => y.LinkedObjectKey).FirstOrDefault();

                    //Load the related schedule if they are present
                    if (auto != null)
                    {
                        AutoUnlock = Schedules.SingleOrDefault(x => x.Key == auto);
                    }
                    if (badge != null)
                    {
                        BadgeUnlock = Schedules.SingleOrDefault(x => x.Key == badge);
                    }
                    if (dual != null)
                    {
                        DualAuthentication = Schedules.SingleOrDefault(x => x.Key == dual);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }
                else
                {
                    GlobalContext.HandleException(ex, nameof(ControllerViewModel), nameof(LoadCardFormats));
                }
            }
        }

        /// <summary>
        /// Loads the objects that reference this controller under the Controller relation. A
        /// controller without a key or without links is skipped and Reader and Downstream keep
        /// their values. SingleOrDefault throws when more than one object of either kind refers to
        /// the controller.
        /// </summary>
        private async Task LoadReaderAndDownstream()
        {
            try
            {
                if (Item != null && !string.IsNullOrEmpty(Key) && Item.ObjectLinks != null)
                {
                    Reader = (await GlobalContext.Client.GetReferencingObjectsAsync<IsonasReaderInfo>(Item, "Controller")).SingleOrDefault();
                    Downstream = (await GlobalContext.Client.GetReferencingObjectsAsync<IsonasDownstreamInfo>(Item, "Controller")).SingleOrDefault();
                }
            }
            catch (Exception ex)
            {
                // A not-found answer means nothing refers to the controller yet. It is swallowed,
                // and any assignment not yet reached keeps its earlier value.
                if (ex is FailedOutcomeException foe && foe.HttpStatus == System.Net.HttpStatusCode.NotFound)
                {
                    //Nothing referencing this controller yet, nothing to load
                }
                else if (!IsInitialized)
                {
                    throw ex;
                }
                else
                {
                    GlobalContext.HandleException(ex, nameof(IsonosReaderViewModel), nameof(LoadReaderAndDownstream));
                }
            }
        }

        /// <summary>
        /// Sets caption, icon, folder and type name; each Create calls it once. ?? binds looser
        /// than +, so a null CommonName gives the New and reader texts joined by a space, while an
        /// empty name stays an empty caption.
        /// </summary>
        protected void Initialize(FolderInfo folder, Type type)
        {
            Caption = CommonName ?? Resources.New + " " + Resources.Isonas_Reader;
            CaptionImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(ControlerGlyphPath));
            Folder = folder;
            Type = type.Name.Replace("Info", "");
        }

        #region Commands

        /// <summary>
        /// The incoming action is replaced by this deletion routine, which base.Delete then
        /// receives. After the server delete it sends a tree refresh with no item key and an
        /// instance refresh with the Delete action, then closes the document; on failure the
        /// document stays open and the error is shown.
        /// </summary>
        public override void Delete(Action action)
        {
            action = async () =>
            {
                try
                {
                    await GlobalContext.Client.DeleteControllerAsync((ControllerInfo)Item);
                    // Publish refresh required for tree refresh.
                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(ControllerInfo),
                        ItemKey = null,
                        CommonName = Item.CommonName
                    });

                    Messenger.Default.Send(new RefreshRequired
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(InstanceInfo),
                        Action = "Delete"
                    });

                    Close();
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IsonosReaderViewModel), nameof(Delete)), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            };

            base.Delete(action);
        }

        /// <summary>
        /// Each door command below publishes a command event in the com.lanmerel.ac.commands
        /// namespace, using the nickname that picks the operation. Reader is used as the source, so
        /// Reader must already have been loaded. When it is null, the NullReferenceException is
        /// caught and shown like any other error.
        /// </summary>
        public async Task PushIsonasControllerDatabase()
        {
            try
            {
                // The payload names the reader as source and the controller as destination, the
                // event is stamped with the current UTC time, and it carries a link to the
                // controller under the Controller relation.
                await GlobalContext.Client.PublishEventAsync(Folder,
                    "com.lanmerel.ac.commands",
                    new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "downloadDB" },
                    DateTime.UtcNow,
                    new
                    {
                        SourceCommonName = Reader.CommonName,
                        SourceKey = Reader.Key,
                        DestinationCommonName = Item.CommonName,
                        DestinationKey = Item.Key
                    },
                    Item.AsObjectLink("Controller"));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IsonosReaderViewModel), nameof(PushIsonasControllerDatabase)), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public async Task Pulse()
        {
            try
            {
                await GlobalContext.Client.PublishEventAsync(Folder,
                    "com.lanmerel.ac.commands",
                    new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "pulse" },
                    DateTime.UtcNow,
                    new
                    {
                        SourceCommonName = Reader.CommonName,
                        SourceKey = Reader.Key,
                        DestinationCommonName = Item.CommonName,
                        DestinationKey = Item.Key
                    },
                    Item.AsObjectLink("Controller"));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IsonosReaderViewModel), nameof(Pulse)), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public async Task Unlock()
        {
            try
            {
                await GlobalContext.Client.PublishEventAsync(Folder,
                    "com.lanmerel.ac.commands",
                    new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "unlock" },
                    DateTime.UtcNow,
                    new
                    {
                        SourceCommonName = Reader.CommonName,
                        SourceKey = Reader.Key,
                        DestinationCommonName = Item.CommonName,
                        DestinationKey = Item.Key
                    },
                    Item.AsObjectLink("Controller"));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IsonosReaderViewModel), nameof(Unlock)), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public async Task LockDown()
        {
            try
            {
                await GlobalContext.Client.PublishEventAsync(Folder,
                    "com.lanmerel.ac.commands",
                    new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "lockDown" },
                    DateTime.UtcNow,
                    new
                    {
                        SourceCommonName = Reader.CommonName,
                        SourceKey = Reader.Key,
                        DestinationCommonName = Item.CommonName,
                        DestinationKey = Item.Key
                    },
                    Item.AsObjectLink("Controller"));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(IsonosReaderViewModel), nameof(LockDown)), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public async Task Reset()
        {
            try
            {
                await GlobalContext.Client.PublishEventAsync(Folder,
                    "com.lanmerel.ac.commands",
                    new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "reset" },
                    DateTime.UtcNow,
                    new
                    {
                        SourceCommonName = Reader.CommonName,
                        SourceKey = Reader.Key,
                        DestinationCommonName = Item.CommonName,
                        DestinationKey = Item.Key
                    },
                    Item.AsObjectLink("Controller"));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", nameof(Reset)), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public async Task OnlineMode()
        {
            try
            {
                await GlobalContext.Client.PublishEventAsync(Folder,
                    "com.lanmerel.ac.commands",
                    new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "onlineMode" },
                    DateTime.UtcNow,
                    new
                    {
                        SourceCommonName = Reader.CommonName,
                        SourceKey = Reader.Key,
                        DestinationCommonName = Item.CommonName,
                        DestinationKey = Item.Key
                    },
                    Item.AsObjectLink("Controller"));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", nameof(OnlineMode)), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public async Task ClearAndReload()
        {
            try
            {
                await GlobalContext.Client.PublishEventAsync(Folder,
                    "com.lanmerel.ac.commands",
                    new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "clearAndReload" },
                    DateTime.UtcNow,
                    new
                    {
                        SourceCommonName = Reader.CommonName,
                        SourceKey = Reader.Key,
                        DestinationCommonName = Item.CommonName,
                        DestinationKey = Item.Key
                    },
                    Item.AsObjectLink("Controller"));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", nameof(ClearAndReload)), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public async Task Reboot()
        {
            try
            {
                await GlobalContext.Client.PublishEventAsync(Folder,
                    "com.lanmerel.ac.commands",
                    new MonikerItem { Namespace = "com.lanmerel.ac.commands", Nickname = "reboot" },
                    DateTime.UtcNow,
                    new
                    {
                        SourceCommonName = Reader.CommonName,
                        SourceKey = Reader.Key,
                        DestinationCommonName = Item.CommonName,
                        DestinationKey = Item.Key
                    },
                    Item.AsObjectLink("Controller"));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, "ReaderViewModel", nameof(Reboot)), Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Runs the checks in a fixed order and returns a one-element array holding the first
        /// failure, or null when all pass. A null propertyName runs every check, which is how
        /// HasErrors uses it; a named property runs only its own block.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                // Only null or empty fails, so a name made of spaces passes this check.
                if (IsSubmitting && string.IsNullOrEmpty(CommonName)) { return new[] { Resources.Please_enter_a_display_name }; }
            }
            if (propertyName == null || propertyName == nameof(MacAddress))
            {
                // An empty MAC skips the format checks; ValidateMacAddress marks the controller
                // disabled in that case instead.
                if (IsSubmitting && !string.IsNullOrEmpty(MacAddress))
                {
                    // The accepted form depends on the controller type: six upper-case hex pairs
                    // joined by colons, e.g. 00:1A:2B:3C:4D:5E. IPBridge2 also accepts a ;1 or ;2
                    // suffix and IPBridge3 a ;1 to ;3 suffix, e.g. 00:1A:2B:3C:4D:5E;3; other
                    // types accept no suffix. Lower-case hex fails for every type.
                    if (Item.GetType() == typeof(Lanmerel.Keep.WebApi.Model.IsonasIPBridge2Info) && !Regex.IsMatch(MacAddress, "^([0-9A-F]{2}[:]){5}([0-9A-F]{2})(|[;][1-2])$"))
                    {
                        return new[] { Resources.The_value_entered_does_not_appear_to_be_a_valid_mac_address };
                    }
                    if (Item.GetType() == typeof(Lanmerel.Keep.WebApi.Model.IsonasIPBridge3Info) && !Regex.IsMatch(MacAddress, "^([0-9A-F]{2}[:]){5}([0-9A-F]{2})(|[;][1-3])$"))
                    {
                        return new[] { Resources.The_value_entered_does_not_appear_to_be_a_valid_mac_address };
                    }
                    if (Item.GetType() != typeof(Lanmerel.Keep.WebApi.Model.IsonasIPBridge3Info) && Item.GetType() != typeof(Lanmerel.Keep.WebApi.Model.IsonasIPBridge2Info) && !Regex.IsMatch(MacAddress, "^([0-9A-F]{2}[:]){5}([0-9A-F]{2})$"))
                    {
                        return new[] { Resources.The_value_entered_does_not_appear_to_be_a_valid_mac_address };
                    }
                }
                // Checked after the format, so a malformed MAC reports its format error first.
                if (IsSubmitting && !IsMacAddressAvailable)
                {
                    return new[] { Resources.Mac_address_is_not_available };
                }
            }
            // Each numeric check also sets SecondryViewHasError when it fails, which Saving reads
            // to open the secondary pane; the message names the 0 to 255 range.
            if (propertyName == null || propertyName == nameof(DoorRelayTime)) { if (IsSubmitting) { if (DoorRelayTime < 00 || DoorRelayTime > 255) { SecondryViewHasError = true; return new[] { Resources.Please_enter_a_value_between_0_to_255 }; } } }
            if (propertyName == null || propertyName == nameof(AdaUnlockTime)) { if (IsSubmitting) { if (AdaUnlockTime < 00 || AdaUnlockTime > 255) { SecondryViewHasError = true; return new[] { Resources.Please_enter_a_value_between_0_to_255 }; } } }
            if (propertyName == null || propertyName == nameof(DualAuthenticationTimeout)) { if (IsSubmitting) { if (DualAuthenticationTimeout < 00 || DualAuthenticationTimeout > 255) { SecondryViewHasError = true; return new[] { Resources.Please_enter_a_value_between_0_to_255 }; } } }
            if (propertyName == null || propertyName == nameof(PinLength)) { if (IsSubmitting) { if (PinLength < 00 || PinLength > 255) { SecondryViewHasError = true; return new[] { Resources.Please_enter_a_value_between_0_to_255 }; } } }
            if (propertyName == null || propertyName == nameof(PinTimeout)) { if (IsSubmitting) { if (PinTimeout < 00 || PinTimeout > 255) { SecondryViewHasError = true; return new[] { Resources.Please_enter_a_value_between_0_to_255 }; } } }
            if (propertyName == null || propertyName == nameof(PinStartChar1)) { if (IsSubmitting) { if (PinStartChar1 < 00 || PinStartChar1 > 255) { SecondryViewHasError = true; return new[] { Resources.Please_enter_a_value_between_0_to_255 }; } } }
            if (propertyName == null || propertyName == nameof(PinStartChar2)) { if (IsSubmitting) { if (PinStartChar2 < 00 || PinStartChar2 > 255) { SecondryViewHasError = true; return new[] { Resources.Please_enter_a_value_between_0_to_255 }; } } }
            if (propertyName == null || propertyName == nameof(PinEndChar1)) { if (IsSubmitting) { if (PinEndChar1 < 00 || PinEndChar1 > 255) { SecondryViewHasError = true; return new[] { Resources.Please_enter_a_value_between_0_to_255 }; } } }
            if (propertyName == null || propertyName == nameof(PinEndChar2)) { if (IsSubmitting) { if (PinEndChar1 < 00 || PinEndChar1 > 255) { SecondryViewHasError = true; return new[] { Resources.Please_enter_a_value_between_0_to_255 }; } } }
            return null;
        }

        /// <summary>
        /// Runs GetErrors(null) on each read, side effect on SecondryViewHasError included; any
        /// non-null result counts as an error.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        /// <summary>
        /// Required by INotifyDataErrorInfo; in this class errors refresh through the change
        /// notices that IsSubmitting raises.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
