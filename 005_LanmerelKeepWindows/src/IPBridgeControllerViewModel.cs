/*
 * Backs an editor for an IP bridge controller made of two or three units. The first unit is the
 * document's Item; the other units are rebuilt from this view model's numbered properties on every
 * save. A controller is opened through one of the Create methods. They set AddingIPBridge3 before
 * Initialize, so the caption and the later steps use the right unit count, and Initialize then
 * loads the card-format and schedule lists. Saving checks the MAC address with the server, builds
 * the secondary units and turns on validation through IsSubmitting; if GetErrors reports nothing,
 * it adds new units with suffixed MAC addresses and writes each unit's schedule and card-format
 * links. When validation fails, the ControllerTwoHasError and ControllerThreeHasError flags that
 * GetErrors sets decide which unit's page is shown, while Messenger messages keep the lists
 * current and announce controller and license refreshes after a save.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using System.Collections;
using System.Collections.Generic;

using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;

using Lanmerel.Keep.WebApi.Model;


namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Document view model over an IsonasRCInfo that reports its own validation errors through
    /// INotifyDataErrorInfo. Errors are produced only while IsSubmitting is true, so the form shows
    /// none until the first save attempt.
    /// </summary>
    public class IPBridgeControllerViewModel : DocumentViewModel<IsonasRCInfo>, INotifyDataErrorInfo
    {


        /// <summary>
        /// Select which unit's settings page is shown. Initialize sets ViewControllerOne. Saving
        /// sets the page of the unit found in error, checking unit three before unit two. Like the
        /// other virtual auto-properties, they get change notification from the DevExpress POCO
        /// proxy that ViewModelSource.Create builds.
        /// </summary>
        public virtual bool ViewControllerOne { get; set; }
        public virtual bool ViewControllerTwo { get; set; }
        public virtual bool ViewControllerThree { get; set; }

        /// <summary>
        /// Set as a side effect of GetErrors when a unit-two or unit-three check fails, and cleared
        /// by Saving just before validation runs. They are not virtual, so the POCO proxy raises no
        /// change notification for them; only Saving reads them back.
        /// </summary>
        public bool ControllerTwoHasError { get; set; }
        public bool ControllerThreeHasError { get; set; }

      

        /// <summary>
        /// Chooses the three-unit layout. When true, Saving builds Item2a and Item3 instead of
        /// Item2, MAC suffixes run up to ;3, unit-three names and ranges are validated, and the
        /// caption names IPBridge3. Only the Create overload for a new controller sets it; the
        /// overload for an existing item leaves it at false.
        /// </summary>
        public virtual bool AddingIPBridge3 { get; set; }


        /// <summary>
        /// Unsuffixed properties such as this one go through GetItemProperty/SetItemProperty and
        /// hold the first unit's settings, which Saving sends as Item. The numbered ones use
        /// GetProperty/SetProperty and reach the other units only through LoadIPBridge2Info or
        /// LoadIPBridge3Info. An empty MacAddress passes validation but makes ValidateMacAddress
        /// mark the controller disabled.
        /// </summary>
        public virtual String MacAddress
        {
            get { return GetItemProperty(() => MacAddress); }
            set { SetItemProperty(() => MacAddress, value); }
        }
        /// <summary>
        /// Names for the second and third units. GetErrors requires CommonName2 in both layouts and
        /// CommonName3 only when AddingIPBridge3 is true. A change to either also recomputes the
        /// caption through OnPropertyChanged.
        /// </summary>
        public virtual String CommonName2
        {
            get { return GetProperty(() => CommonName2); }
            set { SetProperty(() => CommonName2, value); }
        }
        public virtual String CommonName3
        {
            get { return GetProperty(() => CommonName3); }
            set { SetProperty(() => CommonName3, value); }
        }
        /// <summary>
        /// Selections for the first unit's card format and schedules. LoadCardFormats and
        /// LoadSchedules fill them from Item's object links, and Saving writes them back through
        /// SaveCardFormat and the schedule save methods, where null means an existing link is
        /// removed.
        /// </summary>
        public virtual CardFormatInfo CardFormat { get; set; }
        public virtual ScheduleInfo AutoUnlock { get; set; }
        public virtual ScheduleInfo BadgeUnlock { get; set; }
        public virtual ScheduleInfo DualAuthentication { get; set; }




        /// <summary>
        /// First unit's time zone. The other units use TimeZone2 and TimeZone3, which the Load
        /// methods copy into them.
        /// </summary>
        public virtual String TimeZone
        {
            get { return GetItemProperty(() => TimeZone); }
            set { SetItemProperty(() => TimeZone, value); }
        }


        public virtual ushort? OemCode
        {
            get { return GetItemProperty(() => OemCode); }
            set { SetItemProperty(() => OemCode, value); }
        }
        public virtual String EncryptionKey
        {
            get { return GetItemProperty(() => EncryptionKey); }
            set { SetItemProperty(() => EncryptionKey, value); }
        }
        public virtual String Type
        {
            get { return GetProperty(() => Type); }
            set { SetProperty(() => Type, value); }
        }
        /// <summary>
        /// Held as an int, while the ranged values below are bytes. GetErrors applies no range
        /// check to the backlight timeout of any unit.
        /// </summary>
        public virtual int KeypadBacklightTimeout
        {
            get { return GetItemProperty(() => KeypadBacklightTimeout); }
            set { SetItemProperty(() => KeypadBacklightTimeout, value); }
        }
        public virtual IsonasExternalWiegandSetting? ExternalWiegandSetting
        {
            get { return GetItemProperty(() => ExternalWiegandSetting); }
            set { SetItemProperty(() => ExternalWiegandSetting, value); }
        }
        public virtual IsonasBeepType? BeepTypeOnAccept
        {
            get { return GetItemProperty(() => BeepTypeOnAccept); }
            set { SetItemProperty(() => BeepTypeOnAccept, value); }
        }
        public virtual IsonasDualAuthenticationMode? DualAuthenticationMode
        {
            get { return GetItemProperty(() => DualAuthenticationMode); }
            set { SetItemProperty(() => DualAuthenticationMode, value); }
        }
        public virtual IsonasKeypadMode? KeypadMode
        {
            get { return GetItemProperty(() => KeypadMode); }
            set { SetItemProperty(() => KeypadMode, value); }
        }
        public virtual IsonasHidType? HidType
        {
            get { return GetItemProperty(() => HidType); }
            set { SetItemProperty(() => HidType, value); }
        }
        public virtual bool EncryptionEnabled
        {
            get { return GetItemProperty(() => EncryptionEnabled); }
            set { SetItemProperty(() => EncryptionEnabled, value); }
        }
        public virtual bool RelayDeactivateOnTamper
        {
            get { return GetItemProperty(() => RelayDeactivateOnTamper); }
            set { SetItemProperty(() => RelayDeactivateOnTamper, value); }
        }
        public virtual bool RexStatusOnly
        {
            get { return GetItemProperty(() => RexStatusOnly); }
            set { SetItemProperty(() => RexStatusOnly, value); }
        }
        public virtual bool AuxInputStatusOnly
        {
            get { return GetItemProperty(() => AuxInputStatusOnly); }
            set { SetItemProperty(() => AuxInputStatusOnly, value); }
        }
        public virtual bool DposStatusOnly
        {
            get { return GetItemProperty(() => DposStatusOnly); }
            set { SetItemProperty(() => DposStatusOnly, value); }
        }
        public virtual bool Ttl1Reversed
        {
            get { return GetItemProperty(() => Ttl1Reversed); }
            set { SetItemProperty(() => Ttl1Reversed, value); }
        }
        public virtual bool Ttl2Reversed
        {
            get { return GetItemProperty(() => Ttl2Reversed); }
            set { SetItemProperty(() => Ttl2Reversed, value); }
        }
        public virtual bool Ttl1RelayAssociate
        {
            get { return GetItemProperty(() => Ttl1RelayAssociate); }
            set { SetItemProperty(() => Ttl1RelayAssociate, value); }
        }
        public virtual bool Ttl2RelayAssociate
        {
            get { return GetItemProperty(() => Ttl2RelayAssociate); }
            set { SetItemProperty(() => Ttl2RelayAssociate, value); }
        }
        public virtual bool LocalAlarmOnRex
        {
            get { return GetItemProperty(() => LocalAlarmOnRex); }
            set { SetItemProperty(() => LocalAlarmOnRex, value); }
        }
        public virtual bool LocalAlarmOnForcedAndHeld
        {
            get { return GetItemProperty(() => LocalAlarmOnForcedAndHeld); }
            set { SetItemProperty(() => LocalAlarmOnForcedAndHeld, value); }
        }
        public virtual bool LocalAlarmOnTamper
        {
            get { return GetItemProperty(() => LocalAlarmOnTamper); }
            set { SetItemProperty(() => LocalAlarmOnTamper, value); }
        }
        public virtual bool BeepOnRex
        {
            get { return GetItemProperty(() => BeepOnRex); }
            set { SetItemProperty(() => BeepOnRex, value); }
        }
        public virtual bool BeepOnTamper
        {
            get { return GetItemProperty(() => BeepOnTamper); }
            set { SetItemProperty(() => BeepOnTamper, value); }
        }
        public virtual bool BeepOnReject
        {
            get { return GetItemProperty(() => BeepOnReject); }
            set { SetItemProperty(() => BeepOnReject, value); }
        }
        /// <summary>
        /// Nullable byte on the first unit, unlike the plain byte versions for units two and three.
        /// GetErrors treats null as 0 in its range check.
        /// </summary>
        public virtual byte? DoorRelayTime
        {
            get { return GetItemProperty(() => DoorRelayTime); }
            set { SetItemProperty(() => DoorRelayTime, value); }
        }
        public virtual bool CommandedKeypadDisabled
        {
            get { return GetItemProperty(() => CommandedKeypadDisabled); }
            set { SetItemProperty(() => CommandedKeypadDisabled, value); }
        }

        public virtual byte? AdaUnlockTime
        {
            get { return GetItemProperty(() => AdaUnlockTime); }
            set { SetItemProperty(() => AdaUnlockTime, value); }
        }
        public virtual byte? DualAuthenticationTimeout
        {
            get { return GetItemProperty(() => DualAuthenticationTimeout); }
            set { SetItemProperty(() => DualAuthenticationTimeout, value); }
        }
        public virtual bool AuxRexLedDisable
        {
            get { return GetItemProperty(() => AuxRexLedDisable); }
            set { SetItemProperty(() => AuxRexLedDisable, value); }
        }
        public virtual bool LockOnClose
        {
            get { return GetItemProperty(() => LockOnClose); }
            set { SetItemProperty(() => LockOnClose, value); }
        }
        public virtual bool LockOnOpen
        {
            get { return GetItemProperty(() => LockOnOpen); }
            set { SetItemProperty(() => LockOnOpen, value); }
        }
        public virtual bool StandaloneAsync
        {
            get { return GetItemProperty(() => StandaloneAsync); }
            set { SetItemProperty(() => StandaloneAsync, value); }
        }
        public virtual bool FailSecure
        {
            get { return GetItemProperty(() => FailSecure); }
            set { SetItemProperty(() => FailSecure, value); }
        }
        public virtual bool EofEnabled
        {
            get { return GetItemProperty(() => EofEnabled); }
            set { SetItemProperty(() => EofEnabled, value); }
        }
        public virtual bool NetworkAsync
        {
            get { return GetItemProperty(() => NetworkAsync); }
            set { SetItemProperty(() => NetworkAsync, value); }
        }
        public virtual bool AcceptFirstKeypress
        {
            get { return GetItemProperty(() => AcceptFirstKeypress); }
            set { SetItemProperty(() => AcceptFirstKeypress, value); }
        }
        public virtual bool KeypadBacklightAlwaysOn
        {
            get { return GetItemProperty(() => KeypadBacklightAlwaysOn); }
            set { SetItemProperty(() => KeypadBacklightAlwaysOn, value); }
        }
        public virtual bool FixedPinLength
        {
            get { return GetItemProperty(() => FixedPinLength); }
            set { SetItemProperty(() => FixedPinLength, value); }
        }
        public virtual bool LockIsolatorEnabled
        {
            get { return GetItemProperty(() => LockIsolatorEnabled); }
            set { SetItemProperty(() => LockIsolatorEnabled, value); }
        }
        public virtual bool UseRexAsAuxInput
        {
            get { return GetItemProperty(() => UseRexAsAuxInput); }
            set { SetItemProperty(() => UseRexAsAuxInput, value); }
        }
        /// <summary>
        /// PIN settings covered by GetErrors' first-unit range group. The start and end characters
        /// are nullable and count as 0 when null.
        /// </summary>
        public virtual byte PinLength
        {
            get { return GetItemProperty(() => PinLength); }
            set { SetItemProperty(() => PinLength, value); }
        }
        public virtual byte PinTimeout
        {
            get { return GetItemProperty(() => PinTimeout); }
            set { SetItemProperty(() => PinTimeout, value); }
        }
        public virtual byte? PinStartChar1
        {
            get { return GetItemProperty(() => PinStartChar1); }
            set { SetItemProperty(() => PinStartChar1, value); }
        }
        public virtual byte? PinStartChar2
        {
            get { return GetItemProperty(() => PinStartChar2); }
            set { SetItemProperty(() => PinStartChar2, value); }
        }
        public virtual byte? PinEndChar1
        {
            get { return GetItemProperty(() => PinEndChar1); }
            set { SetItemProperty(() => PinEndChar1, value); }
        }
        public virtual byte? PinEndChar2
        {
            get { return GetItemProperty(() => PinEndChar2); }
            set { SetItemProperty(() => PinEndChar2, value); }
        }

        #region SecondIPBridgeProperties




        /// <summary>
        /// Second-unit values, held only in this view model. LoadIPBridge2Info copies them into
        /// Item2 for a two-unit bridge, and LoadIPBridge3Info copies them into Item2a for a
        /// three-unit one, so both layouts share this one set. Their schedule and card-format
        /// selections are saved, but LoadSchedules and LoadCardFormats fill in only the first
        /// unit's.
        /// </summary>
        public virtual CardFormatInfo CardFormat2 { get; set; }
        public virtual ScheduleInfo AutoUnlock2 { get; set; }
        public virtual ScheduleInfo BadgeUnlock2 { get; set; }
        public virtual ScheduleInfo DualAuthentication2 { get; set; }
        public virtual String EncryptionKey2
        {
            get { return GetProperty(() => EncryptionKey2); }
            set { SetProperty(() => EncryptionKey2, value); }
        }
        public virtual int KeypadBacklightTimeout2
        {
            get { return GetProperty(() => KeypadBacklightTimeout2); }
            set { SetProperty(() => KeypadBacklightTimeout2, value); }
        }
        public virtual IsonasExternalWiegandSetting? ExternalWiegandSetting2
        {
            get { return GetProperty(() => ExternalWiegandSetting2); }
            set { SetProperty(() => ExternalWiegandSetting2, value); }
        }
        public virtual IsonasBeepType? BeepTypeOnAccept2
        {
            get { return GetProperty(() => BeepTypeOnAccept2); }
            set { SetProperty(() => BeepTypeOnAccept2, value); }
        }
        public virtual IsonasDualAuthenticationMode? DualAuthenticationMode2
        {
            get { return GetProperty(() => DualAuthenticationMode2); }
            set { SetProperty(() => DualAuthenticationMode2, value); }
        }
        public virtual IsonasKeypadMode? KeypadMode2
        {
            get { return GetProperty(() => KeypadMode2); }
            set { SetProperty(() => KeypadMode2, value); }
        }
        public virtual IsonasHidType? HidType2
        {
            get { return GetProperty(() => HidType2); }
            set { SetProperty(() => HidType2, value); }
        }
        public virtual bool EncryptionEnabled2
        {
            get { return GetProperty(() => EncryptionEnabled2); }
            set { SetProperty(() => EncryptionEnabled2, value); }
        }
        public virtual bool RelayDeactivateOnTamper2
        {
            get { return GetProperty(() => RelayDeactivateOnTamper2); }
            set { SetProperty(() => RelayDeactivateOnTamper2, value); }
        }
        public virtual bool RexStatusOnly2
        {
            get { return GetProperty(() => RexStatusOnly2); }
            set { SetProperty(() => RexStatusOnly2, value); }
        }
        public virtual bool AuxInputStatusOnly2
        {
            get { return GetProperty(() => AuxInputStatusOnly2); }
            set { SetProperty(() => AuxInputStatusOnly2, value); }
        }
        public virtual bool DposStatusOnly2
        {
            get { return GetProperty(() => DposStatusOnly2); }
            set { SetProperty(() => DposStatusOnly2, value); }
        }
        public virtual bool Ttl1Reversed2
        {
            get { return GetProperty(() => Ttl1Reversed2); }
            set { SetProperty(() => Ttl1Reversed2, value); }
        }
        public virtual bool Ttl2Reversed2
        {
            get { return GetProperty(() => Ttl2Reversed2); }
            set { SetProperty(() => Ttl2Reversed2, value); }
        }
        public virtual bool Ttl1RelayAssociate2
        {
            get { return GetProperty(() => Ttl1RelayAssociate2); }
            set { SetProperty(() => Ttl1RelayAssociate2, value); }
        }
        public virtual bool Ttl2RelayAssociate2
        {
            get { return GetProperty(() => Ttl2RelayAssociate2); }
            set { SetProperty(() => Ttl2RelayAssociate2, value); }
        }
        public virtual bool LocalAlarmOnRex2
        {
            get { return GetProperty(() => LocalAlarmOnRex2); }
            set { SetProperty(() => LocalAlarmOnRex2, value); }
        }
        public virtual bool LocalAlarmOnForcedAndHeld2
        {
            get { return GetProperty(() => LocalAlarmOnForcedAndHeld2); }
            set { SetProperty(() => LocalAlarmOnForcedAndHeld2, value); }
        }
        public virtual bool LocalAlarmOnTamper2
        {
            get { return GetProperty(() => LocalAlarmOnTamper2); }
            set { SetProperty(() => LocalAlarmOnTamper2, value); }
        }
        public virtual bool BeepOnRex2
        {
            get { return GetProperty(() => BeepOnRex2); }
            set { SetProperty(() => BeepOnRex2, value); }
        }
        public virtual bool BeepOnTamper2
        {
            get { return GetProperty(() => BeepOnTamper2); }
            set { SetProperty(() => BeepOnTamper2, value); }
        }
        public virtual bool BeepOnReject2
        {
            get { return GetProperty(() => BeepOnReject2); }
            set { SetProperty(() => BeepOnReject2, value); }
        }
        /// <summary>
        /// Plain byte, so an unset second-unit relay time is copied to the unit as 0 rather than
        /// null.
        /// </summary>
        public virtual byte DoorRelayTime2
        {
            get { return GetProperty(() => DoorRelayTime2); }
            set { SetProperty(() => DoorRelayTime2, value); }
        }
        public virtual bool CommandedKeypadDisabled2
        {
            get { return GetProperty(() => CommandedKeypadDisabled2); }
            set { SetProperty(() => CommandedKeypadDisabled2, value); }
        }

        public virtual byte AdaUnlockTime2
        {
            get { return GetProperty(() => AdaUnlockTime2); }
            set { SetProperty(() => AdaUnlockTime2, value); }
        }
        public virtual byte DualAuthenticationTimeout2
        {
            get { return GetProperty(() => DualAuthenticationTimeout2); }
            set { SetProperty(() => DualAuthenticationTimeout2, value); }
        }
        public virtual bool AuxRexLedDisable2
        {
            get { return GetProperty(() => AuxRexLedDisable2); }
            set { SetProperty(() => AuxRexLedDisable2, value); }
        }
        public virtual bool LockOnClose2
        {
            get { return GetProperty(() => LockOnClose2); }
            set { SetProperty(() => LockOnClose2, value); }
        }
        public virtual bool LockOnOpen2
        {
            get { return GetProperty(() => LockOnOpen2); }
            set { SetProperty(() => LockOnOpen2, value); }
        }
        public virtual bool StandaloneAsync2
        {
            get { return GetProperty(() => StandaloneAsync2); }
            set { SetProperty(() => StandaloneAsync2, value); }
        }
        public virtual bool FailSecure2
        {
            get { return GetProperty(() => FailSecure2); }
            set { SetProperty(() => FailSecure2, value); }
        }
        public virtual bool EofEnabled2
        {
            get { return GetProperty(() => EofEnabled2); }
            set { SetProperty(() => EofEnabled2, value); }
        }
        public virtual bool NetworkAsync2
        {
            get { return GetProperty(() => NetworkAsync2); }
            set { SetProperty(() => NetworkAsync2, value); }
        }
        public virtual bool AcceptFirstKeypress2
        {
            get { return GetProperty(() => AcceptFirstKeypress2); }
            set { SetProperty(() => AcceptFirstKeypress2, value); }
        }
        public virtual bool KeypadBacklightAlwaysOn2
        {
            get { return GetProperty(() => KeypadBacklightAlwaysOn2); }
            set { SetProperty(() => KeypadBacklightAlwaysOn2, value); }
        }
        public virtual bool FixedPinLength2
        {
            get { return GetProperty(() => FixedPinLength2); }
            set { SetProperty(() => FixedPinLength2, value); }
        }
        public virtual bool LockIsolatorEnabled2
        {
            get { return GetProperty(() => LockIsolatorEnabled2); }
            set { SetProperty(() => LockIsolatorEnabled2, value); }
        }
        public virtual bool UseRexAsAuxInput2
        {
            get { return GetProperty(() => UseRexAsAuxInput2); }
            set { SetProperty(() => UseRexAsAuxInput2, value); }
        }
        public virtual byte PinLength2
        {
            get { return GetProperty(() => PinLength2); }
            set { SetProperty(() => PinLength2, value); }
        }
        public virtual byte PinTimeout2
        {
            get { return GetProperty(() => PinTimeout2); }
            set { SetProperty(() => PinTimeout2, value); }
        }
        /// <summary>
        /// The b suffix marks the second unit's PIN characters and the c suffix the third unit's.
        /// LoadIPBridge2Info and LoadIPBridge3Info map them onto the unit's PinStartChar1,
        /// PinStartChar2, PinEndChar1 and PinEndChar2.
        /// </summary>
        public virtual byte? PinStartChar1b
        {
            get { return GetProperty(() => PinStartChar1b); }
            set { SetProperty(() => PinStartChar1b, value); }
        }
        public virtual byte? PinStartChar2b
        {
            get { return GetProperty(() => PinStartChar2b); }
            set { SetProperty(() => PinStartChar2b, value); }
        }
        public virtual byte? PinEndChar1b
        {
            get { return GetProperty(() => PinEndChar1b); }
            set { SetProperty(() => PinEndChar1b, value); }
        }
        public virtual byte? PinEndChar2b
        {
            get { return GetProperty(() => PinEndChar2b); }
            set { SetProperty(() => PinEndChar2b, value); }
        }
        #endregion

        #region ThirdIPBridgeProperties




        /// <summary>
        /// Third-unit values, used only when AddingIPBridge3 is true. LoadIPBridge3Info copies them
        /// into Item3, and GetErrors checks them only in that mode.
        /// </summary>
        public virtual CardFormatInfo CardFormat3 { get; set; }
        public virtual ScheduleInfo AutoUnlock3 { get; set; }
        public virtual ScheduleInfo BadgeUnlock3 { get; set; }
        public virtual ScheduleInfo DualAuthentication3 { get; set; }





        /// <summary>
        /// Unlike TimeZone2, this one goes through GetProperty/SetProperty. A null value reaches
        /// Item3 as an empty string.
        /// </summary>
        public virtual String TimeZone3
        {
            get { return GetProperty(() => TimeZone3); }
            set { SetProperty(() => TimeZone3, value); }
        }


        public virtual String EncryptionKey3
        {
            get { return GetProperty(() => EncryptionKey3); }
            set { SetProperty(() => EncryptionKey3, value); }
        }
        public virtual int KeypadBacklightTimeout3
        {
            get { return GetProperty(() => KeypadBacklightTimeout3); }
            set { SetProperty(() => KeypadBacklightTimeout3, value); }
        }
        public virtual IsonasExternalWiegandSetting? ExternalWiegandSetting3
        {
            get { return GetProperty(() => ExternalWiegandSetting3); }
            set { SetProperty(() => ExternalWiegandSetting3, value); }
        }
        public virtual IsonasBeepType? BeepTypeOnAccept3
        {
            get { return GetProperty(() => BeepTypeOnAccept3); }
            set { SetProperty(() => BeepTypeOnAccept3, value); }
        }
        public virtual IsonasDualAuthenticationMode? DualAuthenticationMode3
        {
            get { return GetProperty(() => DualAuthenticationMode3); }
            set { SetProperty(() => DualAuthenticationMode3, value); }
        }
        public virtual IsonasKeypadMode? KeypadMode3
        {
            get { return GetProperty(() => KeypadMode3); }
            set { SetProperty(() => KeypadMode3, value); }
        }
        public virtual IsonasHidType? HidType3
        {
            get { return GetProperty(() => HidType3); }
            set { SetProperty(() => HidType3, value); }
        }
        public virtual bool EncryptionEnabled3
        {
            get { return GetProperty(() => EncryptionEnabled3); }
            set { SetProperty(() => EncryptionEnabled3, value); }
        }
        public virtual bool RelayDeactivateOnTamper3
        {
            get { return GetProperty(() => RelayDeactivateOnTamper3); }
            set { SetProperty(() => RelayDeactivateOnTamper3, value); }
        }
        public virtual bool RexStatusOnly3
        {
            get { return GetProperty(() => RexStatusOnly3); }
            set { SetProperty(() => RexStatusOnly3, value); }
        }
        public virtual bool AuxInputStatusOnly3
        {
            get { return GetProperty(() => AuxInputStatusOnly3); }
            set { SetProperty(() => AuxInputStatusOnly3, value); }
        }
        public virtual bool DposStatusOnly3
        {
            get { return GetProperty(() => DposStatusOnly3); }
            set { SetProperty(() => DposStatusOnly3, value); }
        }
        public virtual bool Ttl1Reversed3
        {
            get { return GetProperty(() => Ttl1Reversed3); }
            set { SetProperty(() => Ttl1Reversed3, value); }
        }
        public virtual bool Ttl2Reversed3
        {
            get { return GetProperty(() => Ttl2Reversed3); }
            set { SetProperty(() => Ttl2Reversed3, value); }
        }
        public virtual bool Ttl1RelayAssociate3
        {
            get { return GetProperty(() => Ttl1RelayAssociate3); }
            set { SetProperty(() => Ttl1RelayAssociate3, value); }
        }
        public virtual bool Ttl2RelayAssociate3
        {
            get { return GetProperty(() => Ttl2RelayAssociate3); }
            set { SetProperty(() => Ttl2RelayAssociate3, value); }
        }
        public virtual bool LocalAlarmOnRex3
        {
            get { return GetProperty(() => LocalAlarmOnRex3); }
            set { SetProperty(() => LocalAlarmOnRex3, value); }
        }
        public virtual bool LocalAlarmOnForcedAndHeld3
        {
            get { return GetProperty(() => LocalAlarmOnForcedAndHeld3); }
            set { SetProperty(() => LocalAlarmOnForcedAndHeld3, value); }
        }
        public virtual bool LocalAlarmOnTamper3
        {
            get { return GetProperty(() => LocalAlarmOnTamper3); }
            set { SetProperty(() => LocalAlarmOnTamper3, value); }
        }
        public virtual bool BeepOnRex3
        {
            get { return GetProperty(() => BeepOnRex3); }
            set { SetProperty(() => BeepOnRex3, value); }
        }
        public virtual bool BeepOnTamper3
        {
            get { return GetProperty(() => BeepOnTamper3); }
            set { SetProperty(() => BeepOnTamper3, value); }
        }
        public virtual bool BeepOnReject3
        {
            get { return GetProperty(() => BeepOnReject3); }
            set { SetProperty(() => BeepOnReject3, value); }
        }
        public virtual byte DoorRelayTime3
        {
            get { return GetProperty(() => DoorRelayTime3); }
            set { SetProperty(() => DoorRelayTime3, value); }
        }
        public virtual bool CommandedKeypadDisabled3
        {
            get { return GetProperty(() => CommandedKeypadDisabled3); }
            set { SetProperty(() => CommandedKeypadDisabled3, value); }
        }

        public virtual byte AdaUnlockTime3
        {
            get { return GetProperty(() => AdaUnlockTime3); }
            set { SetProperty(() => AdaUnlockTime3, value); }
        }
        public virtual byte DualAuthenticationTimeout3
        {
            get { return GetProperty(() => DualAuthenticationTimeout3); }
            set { SetProperty(() => DualAuthenticationTimeout3, value); }
        }
        public virtual bool AuxRexLedDisable3
        {
            get { return GetProperty(() => AuxRexLedDisable3); }
            set { SetProperty(() => AuxRexLedDisable3, value); }
        }
        public virtual bool LockOnClose3
        {
            get { return GetProperty(() => LockOnClose3); }
            set { SetProperty(() => LockOnClose3, value); }
        }
        public virtual bool LockOnOpen3
        {
            get { return GetProperty(() => LockOnOpen3); }
            set { SetProperty(() => LockOnOpen3, value); }
        }
        public virtual bool StandaloneAsync3
        {
            get { return GetProperty(() => StandaloneAsync3); }
            set { SetProperty(() => StandaloneAsync3, value); }
        }
        public virtual bool FailSecure3
        {
            get { return GetProperty(() => FailSecure3); }
            set { SetProperty(() => FailSecure3, value); }
        }
        public virtual bool EofEnabled3
        {
            get { return GetProperty(() => EofEnabled3); }
            set { SetProperty(() => EofEnabled3, value); }
        }
        public virtual bool NetworkAsync3
        {
            get { return GetProperty(() => NetworkAsync3); }
            set { SetProperty(() => NetworkAsync3, value); }
        }
        public virtual bool AcceptFirstKeypress3
        {
            get { return GetProperty(() => AcceptFirstKeypress3); }
            set { SetProperty(() => AcceptFirstKeypress3, value); }
        }
        public virtual bool KeypadBacklightAlwaysOn3
        {
            get { return GetProperty(() => KeypadBacklightAlwaysOn3); }
            set { SetProperty(() => KeypadBacklightAlwaysOn3, value); }
        }
        public virtual bool FixedPinLength3
        {
            get { return GetProperty(() => FixedPinLength3); }
            set { SetProperty(() => FixedPinLength3, value); }
        }
        public virtual bool LockIsolatorEnabled3
        {
            get { return GetProperty(() => LockIsolatorEnabled3); }
            set { SetProperty(() => LockIsolatorEnabled3, value); }
        }
        public virtual bool UseRexAsAuxInput3
        {
            get { return GetProperty(() => UseRexAsAuxInput3); }
            set { SetProperty(() => UseRexAsAuxInput3, value); }
        }
        public virtual byte PinLength3
        {
            get { return GetProperty(() => PinLength3); }
            set { SetProperty(() => PinLength3, value); }
        }
        public virtual byte PinTimeout3
        {
            get { return GetProperty(() => PinTimeout3); }
            set { SetProperty(() => PinTimeout3, value); }
        }
        public virtual byte? PinStartChar1c
        {
            get { return GetProperty(() => PinStartChar1c); }
            set { SetProperty(() => PinStartChar1c, value); }
        }
        public virtual byte? PinStartChar2c
        {
            get { return GetProperty(() => PinStartChar2c); }
            set { SetProperty(() => PinStartChar2c, value); }
        }
        public virtual byte? PinEndChar1c
        {
            get { return GetProperty(() => PinEndChar1c); }
            set { SetProperty(() => PinEndChar1c, value); }
        }
        public virtual byte? PinEndChar2c
        {
            get { return GetProperty(() => PinEndChar2c); }
            set { SetProperty(() => PinEndChar2c, value); }
        }
        #endregion

        /// <summary>
        /// ValidateMacAddress sets this to true when the MAC address is empty. LoadIPBridge3Info
        /// copies this property to units two and three, while LoadIPBridge2Info copies
        /// Item.IsDisabled instead.
        /// </summary>
        public bool IsDisabled
        {
            get { return GetItemProperty(() => IsDisabled); }
            set { SetItemProperty(() => IsDisabled, value); }
        }

        /// <summary>
        /// Lockdown and backlight flags for the first unit, stored through the item accessors like
        /// the other unsuffixed settings.
        /// </summary>
        public bool LockdownEnabledInStandalone
        {
            get { return GetItemProperty(() => LockdownEnabledInStandalone); }
            set { SetItemProperty(() => LockdownEnabledInStandalone, value); }
        }
        public bool CardDisabledInLockdown
        {
            get { return GetItemProperty(() => CardDisabledInLockdown); }
            set { SetItemProperty(() => CardDisabledInLockdown, value); }
        }
        public bool RexDisabledInLockdown
        {
            get { return GetItemProperty(() => RexDisabledInLockdown); }
            set { SetItemProperty(() => RexDisabledInLockdown, value); }
        }
        public bool AuxDisabledInLockdown
        {
            get { return GetItemProperty(() => AuxDisabledInLockdown); }
            set { SetItemProperty(() => AuxDisabledInLockdown, value); }
        }
        public bool KeypadBacklightDisabled
        {
            get { return GetItemProperty(() => KeypadBacklightDisabled); }
            set { SetItemProperty(() => KeypadBacklightDisabled, value); }
        }

        public bool LockdownEnabledInStandalone2
        {
            get { return GetProperty(() => LockdownEnabledInStandalone2); }
            set { SetProperty(() => LockdownEnabledInStandalone2, value); }
        }
        public bool CardDisabledInLockdown2
        {
            get { return GetProperty(() => CardDisabledInLockdown2); }
            set { SetProperty(() => CardDisabledInLockdown2, value); }
        }
        public bool RexDisabledInLockdown2
        {
            get { return GetProperty(() => RexDisabledInLockdown2); }
            set { SetProperty(() => RexDisabledInLockdown2, value); }
        }
        public bool AuxDisabledInLockdown2
        {
            get { return GetProperty(() => AuxDisabledInLockdown2); }
            set { SetProperty(() => AuxDisabledInLockdown2, value); }
        }
        public bool KeypadBacklightDisabled2
        {
            get { return GetProperty(() => KeypadBacklightDisabled2); }
            set { SetProperty(() => KeypadBacklightDisabled2, value); }
        }

        public bool LockdownEnabledInStandalone3
        {
            get { return GetProperty(() => LockdownEnabledInStandalone3); }
            set { SetProperty(() => LockdownEnabledInStandalone3, value); }
        }
        public bool CardDisabledInLockdown3
        {
            get { return GetProperty(() => CardDisabledInLockdown3); }
            set { SetProperty(() => CardDisabledInLockdown3, value); }
        }
        public bool RexDisabledInLockdown3
        {
            get { return GetProperty(() => RexDisabledInLockdown3); }
            set { SetProperty(() => RexDisabledInLockdown3, value); }
        }
        public bool AuxDisabledInLockdown3
        {
            get { return GetProperty(() => AuxDisabledInLockdown3); }
            set { SetProperty(() => AuxDisabledInLockdown3, value); }
        }
        public bool KeypadBacklightDisabled3
        {
            get { return GetProperty(() => KeypadBacklightDisabled3); }
            set { SetProperty(() => KeypadBacklightDisabled3, value); }
        }






        /// <summary>
        /// Pack URI of the controller icon inside this application's assembly. Initialize turns it
        /// into the CaptionImage bitmap.
        /// </summary>
        public string ControlerGlyphPath { get { return "pack://application:,,,/Lanmerel.Keep.Windows;component/Images/16/controller.png"; } }


        /// <summary>
        /// Secondary units sent to the server: Item2 for a two-unit bridge, Item2a and Item3 for a
        /// three-unit one. LoadIPBridge2Info or LoadIPBridge3Info replaces these instances at the
        /// start of each save. When the controller is new, they are replaced again by the objects
        /// AddControllerAsync returns.
        /// </summary>
        private IsonasIPBridge2Info Item2 { get; set; } = new IsonasIPBridge2Info();
        private IsonasIPBridge3Info Item2a { get; set; } = new IsonasIPBridge3Info();
        private IsonasIPBridge3Info Item3 { get; set; } = new IsonasIPBridge3Info();


        /// <summary>
        /// Choices offered for card formats and schedules. The loaders replace these collections
        /// instead of refilling them. The Save methods look up an old link's object here when
        /// removing it.
        /// </summary>
        public virtual ObservableCollection<CardFormatInfo> CardFormats { get; set; } = new ObservableCollection<CardFormatInfo>();
        public virtual ObservableCollection<ScheduleInfo> Schedules { get; set; } = new ObservableCollection<ScheduleInfo>();


 
        /// <summary>
        /// Plain auto-property that starts as an empty string, so the null checks in the Load
        /// methods copy it unless it has been set to null.
        /// </summary>
        public virtual string TimeZone2 { get; set; } = string.Empty;
        /// <summary>
        /// Result of the last server MAC check, read by GetErrors.
        /// </summary>
        private bool IsMacAddressAvailable { get; set; } = true;
        /// <summary>
        /// Refers to the same dictionary instance as GlobalContext.GlobalTimeZones.
        /// </summary>
        public virtual Dictionary<string, string> TimeZones { get; set; } = GlobalContext.GlobalTimeZones;


        /// <summary>
        /// Subscribes to RefreshRequired so the lists stay current when card formats or schedules
        /// change elsewhere. A reload reassigns the selections. If the document was clean before
        /// the reload, IsDirty is put back to false afterwards; a document with real edits stays
        /// dirty.
        /// </summary>
        public IPBridgeControllerViewModel(IsonasRCInfo item) : base(item)
        {
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                if (x.ForType == typeof(CardFormatInfo))
                {
                    // For example, with no edits made, a card-format change elsewhere reloads
                    // CardFormats and reassigns CardFormat; the saved false flag then clears any
                    // dirty marking that reassignment caused.
                    var alreadyDirty = IsDirty;
                    await LoadCardFormats();
                    if (!alreadyDirty)
                    {
                        IsDirty = false;
                    }
                }
                if (x.ForType == typeof(ScheduleInfo))
                {
                    var alreadyDirty = IsDirty;
                    await LoadSchedules();
                    if (!alreadyDirty)
                    {
                        IsDirty = false;
                    }
                }
            });
        }

      
        /// <summary>
        /// Builds a view model for a new controller of controllerType, created through its
        /// parameterless constructor by Activator; the cast requires an IsonasRCInfo type.
        /// AddingIPBridge3 is set before Initialize because Initialize reads it to pick the
        /// caption. The await on a completed task means the method finishes synchronously.
        /// </summary>
        public static async Task<IPBridgeControllerViewModel> Create(FolderInfo folder, Type controllerType, bool IpBridge3)
        {
            var readerViewModel = ViewModelSource.Create(() => new IPBridgeControllerViewModel((IsonasRCInfo)Activator.CreateInstance(controllerType)));
            readerViewModel.AddingIPBridge3 = IpBridge3;
            readerViewModel.Initialize(folder, controllerType);
            await Task.CompletedTask;
            return readerViewModel;
        }
        /// <summary>
        /// Opens an existing controller. Folder is set in the object initializer and again by
        /// Initialize. AddingIPBridge3 keeps its default of false, so Saving and GetErrors treat
        /// the item as a two-unit bridge unless that property is changed later.
        /// </summary>
        public static async Task<IPBridgeControllerViewModel> Create(FolderInfo folder, IsonasRCInfo item)
        {

            var readerViewModel = ViewModelSource.Create(() => new IPBridgeControllerViewModel(item)
            {
                Folder = folder
            });
            readerViewModel.Initialize(folder, item.GetType());
            await Task.CompletedTask;
            return readerViewModel;
        }

   


        /// <summary>
        /// Asks the server, through GlobalContext.Client.ValidateMacAddress with this controller's
        /// Key, whether the address is free, and stores the answer for GetErrors. An empty address
        /// is not checked; the controller is marked disabled instead, and GetErrors also lets an
        /// empty address pass.
        /// </summary>
        private async Task ValidateMacAddress()
        {
            if (!string.IsNullOrEmpty(MacAddress))
            {

                var result = await GlobalContext.Client.ValidateMacAddress(MacAddress, Key);
                IsMacAddressAvailable = result.IsAvailable;

            }
            else
            {
                IsDisabled = true;
            }
        }


        /// <summary>
        /// Derives each unit's MAC address from the one entered: a trailing semicolon plus one
        /// digit is stripped, then ;1, ;2 and ;3 are appended. For example, 00:11:22:33:44:55;1
        /// gives the base 00:11:22:33:44:55, so Item gets ...;1 and, in the two-unit layout, Item2
        /// gets ...;2. Stripping first keeps repeated saves from stacking suffixes.
        /// </summary>
        private void SetMACAdresses()
        {
            if (!string.IsNullOrEmpty(MacAddress))
            {
                var baseMac = Regex.Replace(MacAddress, @";[0-9]$", "");
                if (!AddingIPBridge3)
                {
                    Item2.MacAddress = baseMac + ";2";
                }
                if (AddingIPBridge3)
                {
                    Item2a.MacAddress = baseMac + ";2";
                    Item3.MacAddress = baseMac + ";3";
                }


                Item.MacAddress = baseMac + ";1";
            }
        }
        /// <summary>
        /// Runs the whole save: the server MAC check, rebuilding the secondary units, validation,
        /// creating new units, updating links and sending notifications. Any exception goes to
        /// GlobalContext.HandleException, and Close is then not reached, so the editor stays open.
        /// </summary>
        public override async Task Saving()
        {
            try
            {
                // Reset first so that a failed check from an earlier attempt cannot block a save
                // whose address is now empty, because an empty address skips the server check.
                IsMacAddressAvailable = true;
                await ValidateMacAddress();
                // The secondary units are rebuilt before validation so they carry the current
                // field values; exactly one of the two layouts runs.
                if (!AddingIPBridge3)
                {
                    LoadIPBridge2Info();
                }
                if (AddingIPBridge3)
                {
                    LoadIPBridge3Info();
                }
                // The page flags are cleared before IsSubmitting turns validation on, because
                // GetErrors sets them again only for checks that fail now.
                ControllerTwoHasError = false;
                ControllerThreeHasError = false;
                // Turning validation on raises change notifications for the validated properties.
                // HasErrors then runs GetErrors(null), which stops at the first failing check in
                // this order: names, MAC address, unit one, unit two, unit three. So with an empty
                // CommonName the later flags stay false and page one is shown.
                IsSubmitting = true;
                if (!HasErrors)
                {



                    // A clean document skips the server writes but still sends the refresh
                    // messages and closes.
                    if (IsDirty)
                    {

                        // Has to follow LoadIPBridge2Info or LoadIPBridge3Info, because those
                        // replace the secondary objects that receive the suffixed addresses here.
                        SetMACAdresses();
                        // An empty Href is taken as a controller not yet on the server. Each unit
                        // is added in turn and replaced by the returned object, so the Keys and
                        // ObjectLinks used below come from the server.
                        if (string.IsNullOrEmpty(Href))
                        {
                            if (!AddingIPBridge3)
                            {
                                Item = (IsonasIPBridge2Info)await GlobalContext.Client.AddControllerAsync(Folder, Item);
                                Item2 = (IsonasIPBridge2Info)await GlobalContext.Client.AddControllerAsync(Folder, Item2);
                              
                            }
                            else if (AddingIPBridge3)
                            {
                                // In the three-unit layout Item is cast to IsonasIPBridge3Info
                                // instead of IsonasIPBridge2Info, and the units are added first,
                                // second, third, each awaited before the next.
                                Item = (IsonasIPBridge3Info)await GlobalContext.Client.AddControllerAsync(Folder, Item);
                                Item2a = (IsonasIPBridge3Info)await GlobalContext.Client.AddControllerAsync(Folder, Item2a);
                                Item3 = (IsonasIPBridge3Info)await GlobalContext.Client.AddControllerAsync(Folder, Item3);
                            }
                            // Only a newly added controller triggers this license reload for
                            // InstanceInfo in the folder.
                            Messenger.Default.Send(
                                new RefreshRequired
                                {
                                    FolderKey = Folder.Key,
                                    Action = "ReloadLicense",
                                    ForType = typeof(InstanceInfo)
                                });

                        }
                        // Link updates need the first unit's Key. ToDictionary throws if two links
                        // share a Relation, and that exception goes to the catch below.
                        if (Item.Key != null)
                        {
                            // Maps relation names to linked keys, for example AutoUnlock to S1 and
                            // CardFormat to F2; the Save methods compare these with the current
                            // selections.
                            var dict = Item.ObjectLinks.ToDictionary(x => x.Relation, y => y.LinkedObjectKey);
                            if (!AddingIPBridge3)
                            {
                                // Unit two's links are written only when Item2 carries a Key.
                                // Item2 is either the object LoadIPBridge2Info built for this save
                                // or, if the controller was just added, the server's copy.
                                var dict2 = Item2.ObjectLinks.ToDictionary(x => x.Relation, y => y.LinkedObjectKey);
                                await SaveAutoSchedule(dict, AutoUnlock, Item);
                                if (Item2.Key != null) await SaveAutoSchedule(dict2, AutoUnlock2, Item2);
                                await SaveBadgeUnlockSchedule(dict, BadgeUnlock, Item);
                                if (Item2.Key != null) await SaveBadgeUnlockSchedule(dict2, BadgeUnlock2, Item2);
                                await SaveDualAuthentication(dict, DualAuthentication, Item);
                                if (Item2.Key != null) await SaveDualAuthentication(dict2, DualAuthentication2, Item2);
                                await SaveCardFormat(dict, CardFormat, Item);
                                if (Item2.Key != null) await SaveCardFormat(dict2, CardFormat2, Item2);

                            }
                            else if (AddingIPBridge3)
                            {
                                // In the three-unit layout every unit's links are written in the
                                // same order: auto unlock, badge unlock, dual authentication, card
                                // format.
                                var dict2 = Item2a.ObjectLinks.ToDictionary(x => x.Relation, y => y.LinkedObjectKey);
                                var dict3 = Item3.ObjectLinks.ToDictionary(x => x.Relation, y => y.LinkedObjectKey);
                                await SaveAutoSchedule(dict, AutoUnlock, Item);
                                await SaveAutoSchedule(dict2, AutoUnlock2, Item2a);
                                await SaveAutoSchedule(dict3, AutoUnlock3, Item3);
                                await SaveBadgeUnlockSchedule(dict, BadgeUnlock, Item);
                                await SaveBadgeUnlockSchedule(dict2, BadgeUnlock2, Item2a);
                                await SaveBadgeUnlockSchedule(dict3, BadgeUnlock3, Item3);
                                await SaveDualAuthentication(dict, DualAuthentication, Item);
                                await SaveDualAuthentication(dict2, DualAuthentication2, Item2a);
                                await SaveDualAuthentication(dict3, DualAuthentication3, Item3);
                                await SaveCardFormat(dict, CardFormat, Item);
                                await SaveCardFormat(dict2, CardFormat2, Item2a);
                                await SaveCardFormat(dict3, CardFormat3, Item3);


                            }
                        }
                    }
                    // Sent after every save that passes validation, dirty or not, so the folder's
                    // controller list and the Isonas license are both refreshed.
                    Messenger.Default.Send(new RefreshRequired()
                    {
                        FolderKey = Folder.Key,
                        ForType = typeof(ControllerInfo),
                    });
                    Messenger.Default.Send(
       new RefreshRequired
       {
           Action = "ReloadIsonasLicense",
       });
                    IsDirty = false;
                    Close();

                    return;
                }
                // Validation failed, so the page of the unit in error is shown: unit three is
                // checked before unit two, and unit one is the fallback when neither flag was set.
                if (ControllerThreeHasError)
                {
                    ViewControllerThree = true;
                    return;
                }
                if (ControllerTwoHasError)
                {
                    ViewControllerTwo = true;
                    return;
                }
                ViewControllerOne = true;

            }
            catch (Exception x)
            {
                GlobalContext.HandleException(x, nameof(IPBridgeControllerViewModel), nameof(Saving));
            }

        }

 


        /// <summary>
        /// Writes one unit's card-format link. Both non-null branches assign the selection, so a
        /// selected format is assigned on every save whether or not it changed. With no selection,
        /// an existing CardFormat link is removed using the matching entry in CardFormats. Example:
        /// a link to key A with no selection removes A; selection B assigns B whether the link held
        /// A, B or nothing.
        /// </summary>
        private async Task SaveCardFormat(Dictionary<string, string> dict, CardFormatInfo cardFormat, IsonasRCInfo item)
        {
            string cardOld;
            if ((cardFormat != null) && (dict.TryGetValue("CardFormat", out cardOld)) && cardOld != cardFormat.Key)
            {
                await GlobalContext.Client.AssignConnectedObjectAsync(item, cardFormat, "CardFormat");
            }
            else if (cardFormat != null)
            {
                await GlobalContext.Client.AssignConnectedObjectAsync(item, cardFormat, "CardFormat");
            }
            else if (cardFormat == null)
            {
                // Only a cleared selection with an existing link leads to a removal; no link and
                // no selection does nothing.
                if (dict.TryGetValue("CardFormat", out cardOld))
                {
                    CardFormatInfo temp = CardFormats.SingleOrDefault(x => x.Key == cardOld);
                    await GlobalContext.Client.RemoveConnectedObjectAsync(item, temp, "CardFormat");
                }
            }
        }
        /// <summary>
        /// Same rule for the DualAuthentication relation, whose name matches the
        /// nameof(DualAuthentication) key that LoadSchedules reads. A selected schedule is always
        /// assigned, and a cleared one removes the old link, which is looked up in Schedules.
        /// </summary>
        private async Task SaveDualAuthentication(Dictionary<string, string> dict, ScheduleInfo dualAuthentication, IsonasRCInfo item)
        {
            string dualOld;
            if ((dualAuthentication != null) && (dict.TryGetValue("DualAuthentication", out dualOld)) && dualOld != dualAuthentication.Key)
            {
                await GlobalContext.Client.AssignConnectedObjectAsync(item, dualAuthentication, "DualAuthentication");
            }
            else if (dualAuthentication != null)
            {
                await GlobalContext.Client.AssignConnectedObjectAsync(item, dualAuthentication, "DualAuthentication");
            }
            else if (dualAuthentication == null)
            {
                if (dict.TryGetValue("DualAuthentication", out dualOld))
                {
                    ScheduleInfo temp = Schedules.SingleOrDefault(x => x.Key == dualOld);
                    await GlobalContext.Client.RemoveConnectedObjectAsync(item, temp, "DualAuthentication");
                }
            }
        }
        /// <summary>
        /// Same rule for the BadgeUnlock relation: assign whenever a schedule is selected, and
        /// remove the existing link when the selection is null.
        /// </summary>
        private async Task SaveBadgeUnlockSchedule(Dictionary<string, string> dict, ScheduleInfo badgeUnlock, IsonasRCInfo item)
        {
            string badgeOld;
            if ((badgeUnlock != null) && (dict.TryGetValue("BadgeUnlock", out badgeOld)) && badgeOld != badgeUnlock.Key)
            {
                await GlobalContext.Client.AssignConnectedObjectAsync(item, badgeUnlock, "BadgeUnlock");
            }
            else if (badgeUnlock != null)
            {
                await GlobalContext.Client.AssignConnectedObjectAsync(item, badgeUnlock, "BadgeUnlock");
            }
            else if (badgeUnlock == null)
            {
                if (dict.TryGetValue("BadgeUnlock", out badgeOld))
                {
                    ScheduleInfo temp = Schedules.SingleOrDefault(x => x.Key == badgeOld);
                    await GlobalContext.Client.RemoveConnectedObjectAsync(item, temp, "BadgeUnlock");
                }
            }
        }
        /// <summary>
        /// Same rule for the AutoUnlock relation. The relation string must stay equal to
        /// nameof(AutoUnlock), because LoadSchedules uses that name to restore the selection.
        /// </summary>
        private async Task SaveAutoSchedule(Dictionary<string, string> dict, ScheduleInfo autoUnlock, IsonasRCInfo item)
        {
            string autoOld;
            if ((autoUnlock != null) && (dict.TryGetValue("AutoUnlock", out autoOld)) && autoOld != autoUnlock.Key)
            {
                await GlobalContext.Client.AssignConnectedObjectAsync(item, autoUnlock, "AutoUnlock");
            }
            else if (autoUnlock != null)
            {
                await GlobalContext.Client.AssignConnectedObjectAsync(item, autoUnlock, "AutoUnlock");
            }
            else if (autoUnlock == null)
            {
                if (dict.TryGetValue("AutoUnlock", out autoOld))
                {
                    ScheduleInfo temp = Schedules.SingleOrDefault(x => x.Key == autoOld);
                    await GlobalContext.Client.RemoveConnectedObjectAsync(item, temp, "AutoUnlock");
                }
            }
        }


        /// <summary>
        /// Allows saving when the dirty flag is set or a change tracker is pending, nothing is
        /// already saving or deleting, and the user may create controllers (Key null) or update
        /// them (Key set).
        /// </summary>
        public override bool CanSave()
        {
            return (IsDirty || ChangeTrackers.Any()) && !IsSaving && !IsDeleting && ((Key == null && GlobalContext.HasCreatePermission("Controller") || (Key != null && GlobalContext.HasUpdatePermission("Controller"))));
        }

        /// <summary>
        /// The layout, page-selection and error-flag properties skip the base handler, so switching
        /// pages or layouts never reaches the base class's property-change handling.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(AddingIPBridge3) && e.PropertyName != nameof(ViewControllerOne) && e.PropertyName != nameof(ViewControllerTwo) && e.PropertyName != nameof(ViewControllerThree) && e.PropertyName != nameof(ControllerTwoHasError) && e.PropertyName != nameof(ControllerThreeHasError))
            {
                base.OnPropertyChanged(sender, e);
            }

            // A change to any of the three names recomputes the caption, but only the first unit's
            // name appears in it. A blank or whitespace CommonName shows the New_Controller
            // resource instead.
            if (e.PropertyName == nameof(CommonName) || e.PropertyName == nameof(CommonName2) || e.PropertyName == nameof(CommonName3))
            {
                Caption = !string.IsNullOrWhiteSpace(CommonName) ? CommonName : Properties.Resources.New_Controller;
            }

        }
        /// <summary>
        /// Shows unit one's page and loads both lists. Load failures rethrown while IsInitialized
        /// is false land in this catch, which reports them in a message box and closes the editor.
        /// </summary>
        protected override async Task Initialize()
        {
            try
            {
                ViewControllerOne = true;
       
                await LoadCardFormats();
                await LoadSchedules();
            }
            catch (Exception x)
            {
                DXMessageBox.Show(GlobalContext.HandleException(x, nameof(IPBridgeControllerViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }


        }

        //Load Lock 2 Info
        private void LoadIPBridge2Info()
        {
            // Replaces Item2 with a new object built from the second-unit properties, so nothing
            // of the previous Item2 carries into this save. A null name becomes an empty string,
            // which GetErrors then reports as missing.
            Item2 = new IsonasIPBridge2Info()
            {
                CommonName = CommonName2 == null ? string.Empty : CommonName2,
            };
            // Disabled state comes from Item itself here, whereas LoadIPBridge3Info uses the
            // IsDisabled property.
            Item2.IsDisabled = Item.IsDisabled;
            Item2.EncryptionEnabled = EncryptionEnabled2;
            Item2.EncryptionKey = EncryptionKey2;
            Item2.AcceptFirstKeypress = AcceptFirstKeypress2;
            Item2.KeypadBacklightAlwaysOn = KeypadBacklightAlwaysOn2;
            Item2.KeypadBacklightTimeout = KeypadBacklightTimeout2;
            Item2.FixedPinLength = FixedPinLength2;
            Item2.PinLength = PinLength2;
            Item2.PinTimeout = PinTimeout2;
            Item2.PinStartChar1 = PinStartChar1b;
            Item2.PinStartChar2 = PinStartChar2b;
            Item2.PinEndChar1 = PinEndChar1b;
            Item2.PinEndChar2 = PinEndChar2b;
            Item2.LockIsolatorEnabled = LockIsolatorEnabled2;
            Item2.NetworkAsync = NetworkAsync2;
            Item2.EofEnabled = EofEnabled2;
            Item2.StandaloneAsync = StandaloneAsync2;

            Item2.RelayDeactivateOnTamper = RelayDeactivateOnTamper2;
            Item2.RexStatusOnly = RexStatusOnly2;
            Item2.AuxInputStatusOnly = AuxInputStatusOnly2;
            Item2.DposStatusOnly = DposStatusOnly2;
            Item2.Ttl1Reversed = Ttl1Reversed2;
            Item2.Ttl2Reversed = Ttl2Reversed2;
            Item2.Ttl1RelayAssociate = Ttl1RelayAssociate2;
            Item2.Ttl2RelayAssociate = Ttl2RelayAssociate2;
            Item2.LocalAlarmOnRex = LocalAlarmOnRex2;
            Item2.LocalAlarmOnForcedAndHeld = LocalAlarmOnForcedAndHeld2;
            Item2.LocalAlarmOnTamper = LocalAlarmOnTamper2;
            Item2.BeepOnRex = BeepOnRex2;
            Item2.BeepOnTamper = BeepOnTamper2;
            Item2.BeepOnReject = BeepOnReject2;
            Item2.DoorRelayTime = DoorRelayTime2;
            Item2.CommandedKeypadDisabled = CommandedKeypadDisabled2;
            Item2.AdaUnlockTime = AdaUnlockTime2;
            Item2.DualAuthenticationTimeout = DualAuthenticationTimeout2;
            Item2.AuxRexLedDisable = AuxRexLedDisable2;
            Item2.LockOnClose = LockOnClose2;
            Item2.LockOnOpen = LockOnOpen2;
            Item2.FailSecure = FailSecure2;
            Item2.UseRexAsAuxInput = UseRexAsAuxInput2;


            // A null TimeZone2 is skipped, leaving Item2's own default time zone.
            if (TimeZone2 != null)
            {
                Item2.TimeZone = TimeZone2;
            }
    
            // The second unit takes its tags from the first unit.
            Item2.Tags = Item.Tags;
        }

 
        //Load Lock 3 Info
        private void LoadIPBridge3Info()
        {
            //Item2 ip bridge 2 of 3
            Item2a = new IsonasIPBridge3Info()
            {
                CommonName = CommonName2 == null ? string.Empty : CommonName2,
            };
            // Builds both secondary units of a three-unit bridge, with Item2a taking the same
            // second-unit properties that LoadIPBridge2Info gives Item2. Both units get the
            // IsDisabled property, which ValidateMacAddress has just set if the MAC address is
            // empty.
            Item2a.IsDisabled = IsDisabled;
    

            Item2a.EncryptionEnabled = EncryptionEnabled2;
            Item2a.EncryptionKey = EncryptionKey2;
            Item2a.AcceptFirstKeypress = AcceptFirstKeypress2;
            Item2a.KeypadBacklightAlwaysOn = KeypadBacklightAlwaysOn2;
            Item2a.KeypadBacklightTimeout = KeypadBacklightTimeout2;
            Item2a.FixedPinLength = FixedPinLength2;
            Item2a.PinLength = PinLength2;
            Item2a.PinTimeout = PinTimeout2;
            Item2a.PinStartChar1 = PinStartChar1b;
            Item2a.PinStartChar2 = PinStartChar2b;
            Item2a.PinEndChar1 = PinEndChar1b;
            Item2a.PinEndChar2 = PinEndChar2b;
            Item2a.LockIsolatorEnabled = LockIsolatorEnabled2;
            Item2a.NetworkAsync = NetworkAsync2;
            Item2a.EofEnabled = EofEnabled2;
            Item2a.StandaloneAsync = StandaloneAsync2;

            Item2a.RelayDeactivateOnTamper = RelayDeactivateOnTamper2;
            Item2a.RexStatusOnly = RexStatusOnly2;
            Item2a.AuxInputStatusOnly = AuxInputStatusOnly2;
            Item2a.DposStatusOnly = DposStatusOnly2;
            Item2a.Ttl1Reversed = Ttl1Reversed2;
            Item2a.Ttl2Reversed = Ttl2Reversed2;
            Item2a.Ttl1RelayAssociate = Ttl1RelayAssociate2;
            Item2a.Ttl2RelayAssociate = Ttl2RelayAssociate2;
            Item2a.LocalAlarmOnRex = LocalAlarmOnRex2;
            Item2a.LocalAlarmOnForcedAndHeld = LocalAlarmOnForcedAndHeld2;
            Item2a.LocalAlarmOnTamper = LocalAlarmOnTamper2;
            Item2a.BeepOnRex = BeepOnRex2;
            Item2a.BeepOnTamper = BeepOnTamper2;
            Item2a.BeepOnReject = BeepOnReject2;
            Item2a.DoorRelayTime = DoorRelayTime2;
            Item2a.CommandedKeypadDisabled = CommandedKeypadDisabled2;
            Item2a.AdaUnlockTime = AdaUnlockTime2;
            Item2a.DualAuthenticationTimeout = DualAuthenticationTimeout2;
            Item2a.AuxRexLedDisable = AuxRexLedDisable2;
            Item2a.LockOnClose = LockOnClose2;
            Item2a.LockOnOpen = LockOnOpen2;
            Item2a.FailSecure = FailSecure2;
            Item2a.UseRexAsAuxInput = UseRexAsAuxInput2;

            //item3 ip bridge 3 of 3
            Item3 = new IsonasIPBridge3Info()
            {
                CommonName = string.IsNullOrWhiteSpace(CommonName3) ? string.Empty : CommonName3,
            };
            // Item3's name uses IsNullOrWhiteSpace, so a name of only spaces becomes an empty
            // string here, while Item2a keeps such a name as typed.
            Item3.IsDisabled = IsDisabled;
            // A null TimeZone3 becomes an empty string for Item3.
            Item3.TimeZone = TimeZone3 == null ? string.Empty : TimeZone3;
            Item3.EncryptionEnabled = EncryptionEnabled3;
            Item3.EncryptionKey = EncryptionKey3;
            Item3.AcceptFirstKeypress = AcceptFirstKeypress3;
            Item3.KeypadBacklightAlwaysOn = KeypadBacklightAlwaysOn3;
            Item3.KeypadBacklightTimeout = KeypadBacklightTimeout3;
            Item3.FixedPinLength = FixedPinLength3;
            Item3.PinLength = PinLength3;
            Item3.PinTimeout = PinTimeout3;
            Item3.PinStartChar1 = PinStartChar1c;
            Item3.PinStartChar2 = PinStartChar2c;
            Item3.PinEndChar1 = PinEndChar1c;
            Item3.PinEndChar2 = PinEndChar2c;
            Item3.LockIsolatorEnabled = LockIsolatorEnabled3;
            Item3.NetworkAsync = NetworkAsync3;
            Item3.EofEnabled = EofEnabled3;
            Item3.StandaloneAsync = StandaloneAsync3;

            Item3.RelayDeactivateOnTamper = RelayDeactivateOnTamper3;
            Item3.RexStatusOnly = RexStatusOnly3;
            Item3.AuxInputStatusOnly = AuxInputStatusOnly3;
            Item3.DposStatusOnly = DposStatusOnly3;
            Item3.Ttl1Reversed = Ttl1Reversed3;
            Item3.Ttl2Reversed = Ttl2Reversed3;
            Item3.Ttl1RelayAssociate = Ttl1RelayAssociate3;
            Item3.Ttl2RelayAssociate = Ttl2RelayAssociate3;
            Item3.LocalAlarmOnRex = LocalAlarmOnRex3;
            Item3.LocalAlarmOnForcedAndHeld = LocalAlarmOnForcedAndHeld3;
            Item3.LocalAlarmOnTamper = LocalAlarmOnTamper3;
            Item3.BeepOnRex = BeepOnRex3;
            Item3.BeepOnTamper = BeepOnTamper3;
            Item3.BeepOnReject = BeepOnReject3;
            Item3.DoorRelayTime = DoorRelayTime3;
            Item3.CommandedKeypadDisabled = CommandedKeypadDisabled3;
            Item3.AdaUnlockTime = AdaUnlockTime3;
            Item3.DualAuthenticationTimeout = DualAuthenticationTimeout3;
            Item3.AuxRexLedDisable = AuxRexLedDisable3;
            Item3.LockOnClose = LockOnClose3;
            Item3.LockOnOpen = LockOnOpen3;
            Item3.FailSecure = FailSecure3;
            Item3.UseRexAsAuxInput = UseRexAsAuxInput3;

        

            // Same rule as in LoadIPBridge2Info: the second unit's time zone is copied unless it
            // is null.
            if (TimeZone2 != null)
            {
                Item2a.TimeZone = TimeZone2;
            }

            if (TimeZone3 != null)
            {
                Item3.TimeZone = TimeZone3;
            }

  
            // Both secondary units take their tags from the first unit.
            Item2a.Tags = Item.Tags;
            Item3.Tags = Item.Tags;

        }
        /// <summary>
        /// Fetches the folder's card formats, replaces CardFormats, and selects the format that
        /// Item's CardFormat link points to; nameof(CardFormat) gives the same relation name that
        /// SaveCardFormat writes. Before initialization, errors are rethrown for Initialize to
        /// handle. Afterwards they are only reported through GlobalContext.HandleException.
        /// </summary>
        private async Task LoadCardFormats()
        {
            try
            {
                var cardFormats = await GlobalContext.Client.GetCardFormatsAsync(Folder);
                CardFormats = new ObservableCollection<CardFormatInfo>(cardFormats);
                if (Item != null && Item.ObjectLinks != null)
                {
                    // SingleOrDefault throws if two links carry this relation. With no such link,
                    // the current selection is left unchanged.
                    var cardFormat = Item.ObjectLinks.SingleOrDefault(x => x.Relation == nameof(CardFormat));
                    if (cardFormat != null)
                    {
                        CardFormat = CardFormats.SingleOrDefault(x => x.Key == cardFormat.LinkedObjectKey);
                    }
                }

            }
            catch (Exception x)
            {
                if (!IsInitialized)
                {
                    throw x;
                }
                GlobalContext.HandleException(x, "ControllerViewModel", "LoadCardFormats");
            }
        }
        /// <summary>
        /// Same pattern for the first unit's three schedule relations, using the names AutoUnlock,
        /// BadgeUnlock and DualAuthentication that the Save methods write. A relation with no link
        /// leaves its selection unchanged.
        /// </summary>
        private async Task LoadSchedules()
        {
            try
            {
                var schedules = await GlobalContext.Client.GetSchedulesAsync(Folder);
                Schedules = new ObservableCollection<ScheduleInfo>(schedules);
                if (Item != null && Item.ObjectLinks != null)
                {
                    // Throws on a duplicate Relation. Before initialization that exception is
                    // rethrown to Initialize.
                    var dict = Item.ObjectLinks.ToDictionary(x => x.Relation, y => y.LinkedObjectKey);
                    string auto, badge, dual;
                    if (dict.TryGetValue(nameof(AutoUnlock), out auto))
                    {
                        AutoUnlock = Schedules.SingleOrDefault(x => x.Key == auto);
                    }
                    if (dict.TryGetValue(nameof(BadgeUnlock), out badge))
                    {
                        BadgeUnlock = Schedules.SingleOrDefault(x => x.Key == badge);
                    }
                    if (dict.TryGetValue(nameof(DualAuthentication), out dual))
                    {
                        DualAuthentication = Schedules.SingleOrDefault(x => x.Key == dual);
                    }
                }
            }
            catch (Exception x)
            {
                if (!IsInitialized)
                {
                    throw x;
                }
                GlobalContext.HandleException(x, "ControllerViewModel", "LoadCardFormats");
            }

        }
        protected void Initialize(FolderInfo folder, Type type)
        {
            // The ?? operator binds looser than +, so the caption is CommonName or, when that is
            // null, the New resource, a space and the bridge resource. An empty but non-null name
            // is kept as it is.
            Caption = CommonName ?? Properties.Resources.New + ' ' + Properties.Resources.IPBridge2;
            if (AddingIPBridge3)
            {
                Caption = CommonName ?? Properties.Resources.New + ' ' + Properties.Resources.IPBridge3;
            }
            
            CaptionImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(ControlerGlyphPath));
            Folder = folder;
            // Every occurrence of Info is removed from the class name, for example
            // IsonasIPBridge3Info gives IsonasIPBridge3.
            Type = type.Name.Replace("Info", "");
        }


        #region INotifyDataErrorInfo
        /// <summary>
        /// Switches validation on, since GetErrors returns nothing while this is false. Setting it
        /// raises PropertyChanged for itself and the validated properties so that bindings read
        /// them again and pick up the errors now reported. Saving sets it to true before checking
        /// HasErrors.
        /// </summary>
        public bool IsSubmitting
        {
            get { return isSubmitting; }
            set
            {
                isSubmitting = value;
                RaisePropertyChanged(() => IsSubmitting);
                RaisePropertyChanged(() => CommonName);
                RaisePropertyChanged(() => CommonName2);
                RaisePropertyChanged(() => CommonName3);
                RaisePropertyChanged(nameof(CommonName3));
                RaisePropertyChanged(() => MacAddress);
                RaisePropertyChanged(() => DoorRelayTime);
                RaisePropertyChanged(() => DoorRelayTime2);
                RaisePropertyChanged(() => DoorRelayTime3);
                RaisePropertyChanged(() => AdaUnlockTime);
                RaisePropertyChanged(() => AdaUnlockTime2);
                RaisePropertyChanged(() => AdaUnlockTime3);
                RaisePropertyChanged(() => DualAuthenticationTimeout);
                RaisePropertyChanged(() => DualAuthenticationTimeout2);
                RaisePropertyChanged(() => DualAuthenticationTimeout2);
                RaisePropertyChanged(() => PinLength);
                RaisePropertyChanged(() => PinTimeout);
                RaisePropertyChanged(() => PinStartChar1);
                RaisePropertyChanged(() => PinStartChar2);
                RaisePropertyChanged(() => PinEndChar1);
                RaisePropertyChanged(() => PinEndChar2);
                RaisePropertyChanged(() => PinLength2);
                RaisePropertyChanged(() => PinTimeout2);
                RaisePropertyChanged(() => PinStartChar1b);
                RaisePropertyChanged(() => PinStartChar2b);
                RaisePropertyChanged(() => PinEndChar1b);
                RaisePropertyChanged(() => PinEndChar2b);
                RaisePropertyChanged(() => PinLength2);
                RaisePropertyChanged(() => PinTimeout3);
                RaisePropertyChanged(() => PinStartChar1c);
                RaisePropertyChanged(() => PinStartChar2c);
                RaisePropertyChanged(() => PinEndChar1c);
                RaisePropertyChanged(() => PinEndChar2c);
            }
        }

        bool isSubmitting;
        /// <summary>
        /// Returns at most one message, from the first failing check in the order the blocks
        /// appear. With a property name, only the blocks that name it are tried; with null, all of
        /// them are. Some branches also set ControllerTwoHasError or ControllerThreeHasError, which
        /// Saving uses to choose a page.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == nameof(CommonName))
            {
                if (IsSubmitting)
                {
                    if (String.IsNullOrEmpty(CommonName))
                    {
                        return new string[] { Properties.Resources.Please_enter_a_display_name };
                    }
                }
            }
            // CommonName2 is required in both layouts, because unit two exists in each.
            if (propertyName == null || propertyName == nameof(CommonName2))
            {
                if (IsSubmitting)
                {
                    if (String.IsNullOrEmpty(CommonName2))
                    {
                        this.ControllerTwoHasError = true;
                        return new string[] { Properties.Resources.Please_enter_a_display_name };
                    }
                }
            }
            // Unit three's name is required only for a three-unit bridge.
            if (propertyName == null || propertyName == nameof(CommonName3))
            {
                if (IsSubmitting)
                {
                    if (AddingIPBridge3)
                    {
                        if (String.IsNullOrEmpty(CommonName3))
                        {
                            this.ControllerThreeHasError = true;
                            return new string[] { Properties.Resources.Please_enter_a_display_name };
                        }
                    }
                }
            }
            if (propertyName == null || propertyName == nameof(MacAddress))
            {
                if (IsSubmitting)
                {
                    // An empty address passes. Otherwise it must be six colon-separated pairs of
                    // uppercase hex digits with an optional semicolon and one digit, such as
                    // 00:1A:2B:3C:4D:5E or 00:1A:2B:3C:4D:5E;2; lowercase such as 1a fails.
                    if (!String.IsNullOrEmpty(MacAddress) && !Regex.IsMatch(MacAddress, @"^([0-9A-F]{2}[:]){5}([0-9A-F]{2})(|[;][0-9])$"))
                    {
                        return new string[] { Properties.Resources.The_value_entered_does_not_appear_to_be_a_valid_mac_address };
                    }
                    // Shows a message box each time this branch runs, including the HasErrors call
                    // in Saving, before returning the same text as the error.
                    if (IsSubmitting && !IsMacAddressAvailable)
                    {

                        DXMessageBox.Show(Properties.Resources.Mac_address_is_not_available ?? "", Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        return new string[] { Properties.Resources.Mac_address_is_not_available ?? "" };
                    }
                }
            }
            // Range group for unit one's numeric fields, with nulls counted as 0. No page flag is
            // set here, so a failure leaves Saving showing unit one.
            if (propertyName == null || propertyName == nameof(DoorRelayTime) || propertyName == nameof(AdaUnlockTime)
                || propertyName == nameof(DualAuthenticationTimeout) || propertyName == nameof(PinLength) || propertyName == nameof(PinTimeout)
                || propertyName == nameof(PinStartChar1) || propertyName == nameof(PinStartChar2) || propertyName == nameof(PinEndChar2) || propertyName == nameof(PinEndChar1))
            {
                if (IsSubmitting)
                {
                    if ((DoorRelayTime ?? 0) < 0 || (DoorRelayTime ?? 0) > 255 || (AdaUnlockTime ?? 0) < 0 || (AdaUnlockTime ?? 0) > 255 || (DualAuthenticationTimeout ?? 0) < 0 || (DualAuthenticationTimeout ?? 0) > 255
                        || PinLength < 0 || PinLength > 255 || PinTimeout < 0 || PinTimeout > 255 ||
                        (PinStartChar1 ?? 0) < 0 || (PinStartChar1 ?? 0) > 255 || (PinStartChar2 ?? 0) < 0 || (PinStartChar2 ?? 0) > 255 || (PinEndChar1 ?? 0) < 0 || (PinEndChar1 ?? 0) > 255 ||
                        (PinEndChar2 ?? 0) < 0 || (PinEndChar2 ?? 0) > 255)
                    {
                        return new string[] { Properties.Resources.Please_enter_a_value_between_0_to_255 ?? "" };
                    }
                }
            }

            // Range group for unit two. A failure sets ControllerTwoHasError so that Saving opens
            // unit two's page.
            if (propertyName == null || propertyName == nameof(DoorRelayTime2) || propertyName == nameof(AdaUnlockTime2)
            || propertyName == nameof(DualAuthenticationTimeout2) || propertyName == nameof(PinLength2) || propertyName == nameof(PinTimeout2)
            || propertyName == nameof(PinStartChar1b) || propertyName == nameof(PinStartChar2b) || propertyName == nameof(PinEndChar1b) || propertyName == nameof(PinEndChar2b))
            {
                if (IsSubmitting)
                {
                    if ((DoorRelayTime2 < 0 || DoorRelayTime2 > 255 || AdaUnlockTime2 < 0 || AdaUnlockTime2 > 255 || DualAuthenticationTimeout2 < 0 || DualAuthenticationTimeout2 > 255
                        || PinLength2 < 0 || PinLength2 > 255 || PinTimeout2 < 0 || PinTimeout2 > 255 ||
                        (PinStartChar1b ?? 0) < 0 || (PinStartChar1b ?? 0) > 255 || (PinStartChar2b ?? 0) < 0 || (PinStartChar2b ?? 0) > 255 || (PinEndChar1b ?? 0) < 0 || (PinEndChar1b ?? 0) > 255 ||
                        (PinEndChar2b ?? 0) < 0 || (PinEndChar2b ?? 0) > 255))
                    {
                        this.ControllerTwoHasError = true;
                        return new string[] { Properties.Resources.Please_enter_a_value_between_0_to_255 ?? "" };
                    }
                }
            }

            // Range group for unit three. It applies only when AddingIPBridge3 is true and sets
            // ControllerThreeHasError on failure.
            if (propertyName == null || propertyName == nameof(DoorRelayTime3) || propertyName == nameof(AdaUnlockTime3)
            || propertyName == nameof(DualAuthenticationTimeout3) || propertyName == nameof(PinLength3) || propertyName == nameof(PinTimeout3)
            || propertyName == nameof(PinStartChar1c) || propertyName == nameof(PinStartChar2c) || propertyName == nameof(PinEndChar1c) || propertyName == nameof(PinEndChar2c))
            {
                if (IsSubmitting)
                {
                    if (AddingIPBridge3)
                    {
                        if ((DoorRelayTime3 < 0 || DoorRelayTime3 > 255 || AdaUnlockTime3 < 0 || AdaUnlockTime3 > 255 || DualAuthenticationTimeout3 < 0 || DualAuthenticationTimeout3 > 255
                            || PinLength3 < 0 || PinLength3 > 255 || PinTimeout3 < 0 || PinTimeout3 > 255 ||
                            (PinStartChar1c ?? 0) < 0 || (PinStartChar1c ?? 0) > 255 || (PinStartChar2c ?? 0) < 0 || (PinStartChar2c ?? 0) > 255 || (PinEndChar1c ?? 0) < 0 || (PinEndChar1c ?? 0) > 255 ||
                            (PinEndChar2c ?? 0) < 0 || (PinEndChar2c ?? 0) > 255))
                        {
                            this.ControllerThreeHasError = true;
                            return new string[] { Properties.Resources.Please_enter_a_value_between_0_to_255 ?? "" };
                        }
                    }
                }
            }
            // Null means no error, which also makes HasErrors false when the name passed was null.
            return null;
        }

        /// <summary>
        /// Runs every check through GetErrors(null) on each read, with its side effects on the page
        /// flags and the possible MAC message box.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return GetErrors(null) != null;
            }
        }
        /// <summary>
        /// Declared for INotifyDataErrorInfo, so bindings can subscribe to error updates.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        void RaiseErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }
        #endregion
    }
}
