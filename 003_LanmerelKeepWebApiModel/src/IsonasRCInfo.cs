/*
 * Models a reader controller's configuration as many flat flags and small numeric settings,
 * followed by one read-only status member. Optional modes are nullable enums and nullable bytes,
 * so null stays distinct from zero for each of them. None of the flags constrain one another here.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class IsonasRCInfo : ControllerInfo
    {
        #region Configuration

        public bool EncryptionEnabled { get; set; }
        /// <summary>
        /// EncryptionKey is nullable and marked GeneratorOptional; nothing here requires it when
        /// EncryptionEnabled is true.
        /// </summary>
        [GeneratorOptional]
        public string? EncryptionKey { get; set; }

        public bool AcceptFirstKeypress { get; set; }

        public bool KeypadBacklightAlwaysOn { get; set; }
        public bool KeypadBacklightDisabled { get; set; }
        public int KeypadBacklightTimeout { get; set; }

        /// <summary>
        /// ushort? limits the code to 0 through 65535, and null is kept apart from 0.
        /// </summary>
        public ushort? OemCode { get; set; }

        public bool LockdownEnabledInStandalone { get; set; }
        public bool CardDisabledInLockdown { get; set; }
        public bool RexDisabledInLockdown { get; set; }
        public bool AuxDisabledInLockdown { get; set; }

        public IsonasKeypadMode? KeypadMode { get; set; }
        public bool FixedPinLength { get; set; }
        /// <summary>
        /// Byte settings range from 0 to 255; PinLength is kept whether or not FixedPinLength is
        /// set.
        /// </summary>
        public byte PinLength { get; set; }
        public byte PinTimeout { get; set; }

        /// <summary>
        /// Start and end characters are nullable bytes, so each can be left unset independently of
        /// the others.
        /// </summary>
        public byte? PinStartChar1 { get; set; }
        public byte? PinStartChar2 { get; set; }
        public byte? PinEndChar1 { get; set; }
        public byte? PinEndChar2 { get; set; }

        public bool KeypadBacklightAlwaysOnLocal { get; set; }
        public IsonasExternalWiegandSetting? ExternalWiegandSetting { get; set; }

        public IsonasHidType? HidType { get; set; }

        public bool LockIsolatorEnabled { get; set; }
        /// <summary>
        /// uint? allows 0 through 4294967295 or null, whatever LockIsolatorEnabled holds.
        /// </summary>
        public uint? LockIsolatorCode { get; set; }

        public bool NetworkAsync { get; set; }
        public bool EofEnabled { get; set; }
        public bool StandaloneAsync { get; set; }

        public bool RelayDeactivateOnTamper { get; set; }
        public bool RexStatusOnly { get; set; }
        public bool AuxInputStatusOnly { get; set; }
        public bool DposStatusOnly { get; set; }

        public bool Ttl1Reversed { get; set; }
        public bool Ttl2Reversed { get; set; }

        public bool Ttl1RelayAssociate { get; set; }
        public bool Ttl2RelayAssociate { get; set; }

        public bool LocalAlarmOnRex { get; set; }
        public bool LocalAlarmOnForcedAndHeld { get; set; }
        public bool LocalAlarmOnTamper { get; set; }

        public bool BeepOnRex { get; set; }
        public bool BeepOnTamper { get; set; }
        public bool BeepOnReject { get; set; }
        public IsonasBeepType? BeepTypeOnAccept { get; set; }

        /// <summary>
        /// Door relay, Ada unlock and dual-authentication timeout values are nullable bytes, so
        /// each is at most 255 or unset.
        /// </summary>
        public byte? DoorRelayTime { get; set; }

        public bool CommandedKeypadDisabled { get; set; }

        public byte? AdaUnlockTime { get; set; }

        public byte? DualAuthenticationTimeout { get; set; }
        public IsonasDualAuthenticationMode? DualAuthenticationMode { get; set; }

        public bool AuxRexLedDisable { get; set; }

        public bool LockOnClose { get; set; }
        public bool LockOnOpen { get; set; }
        public bool FailSecure { get; set; }
        public bool UseRexAsAuxInput { get; set; }

        #endregion

        #region Status (Read-only)

        /// <summary>
        /// Only this status member is marked GeneratorIgnore, which separates it from the
        /// configuration region above.
        /// </summary>
        [GeneratorIgnore]
        public PeripheralStatusItem? ReaderStatus { get; set; }

        #endregion
    }
}
