/*
 * Models a lock reader's full configuration: identity and timing settings, credential-format
 * toggles, keypad and PIN settings, alert and failure modes, and arrays of schedules and holidays,
 * while live state sits in a separate status class. The nested item classes are referenced only
 * from the reader and have no behaviour. Every value is an auto-property with no range or
 * consistency checks, and Status is marked GeneratorIgnore while the configuration members are
 * not.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class EngageReaderInfo : EngageDeviceInfo
    {
        public string? LinkId { get; set; }
        public EngageLockTypes EngageLockType { get; set; }
        public LockOperationTypes Type { get; set; }

        public int Relock { get; set; }
        public int CentralDecisionTimeout { get; set; }
        public int CredentialSectorNumber { get; set; }
        public int JaguarSectors { get; set; }
        public int LockId { get; set; }
        /// <summary>
        /// GroupIds is nullable, so an absent list and an empty list are different states for
        /// callers.
        /// </summary>
        public int[]? GroupIds { get; set; }
        public int DoorPropDelay { get; set; }
        public bool DoorPropEnabled { get; set; }
        public int AdaDelay { get; set; }
        public bool FirstManInEnabled { get; set; }
        public bool DogOnNextExit { get; set; }

        public Failures BatteryFailState { get; set; }
        public bool BlinkLEDWhenLocked { get; set; }
        public bool PrivacyRapidBlick { get; set; }
        public bool IPBAuditEnabled { get; set; }
        public bool DaylightSavingTimeEnabled { get; set; }
        /// <summary>
        /// Daylight saving bounds are plain strings; nothing here parses them or ties them to
        /// DaylightSavingTimeEnabled.
        /// </summary>
        public string? DstStart { get; set; }
        public string? DstEnd { get; set; }

        /// <summary>
        /// Held as a nullable string, not a bool, so any on/off check compares text rather than
        /// testing a flag.
        /// </summary>
        public string? ImmediateWiFiAlertEnabled { get; set; }
        public string[]? IndividualWiFiImmediateAlertSelection { get; set; }
        public string? FirmwareAddress { get; set; }
        /// <summary>
        /// Both firmware times are non-nullable, so an unset value reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime FirmwareDownloadTime { get; set; }
        public DateTime FirmwareImplementUpdateTime { get; set; }

        public bool DPSAuditsEnabled { get; set; }
        public bool BeeperEnabled { get; set; }
        public ReaderSensitivities ReaderSensitivity { get; set; }

        public bool ProxConfigHID { get; set; }
        public bool ProxConfigGECASCI { get; set; }
        public bool ProxConfigGE4001 { get; set; }
        public bool ProxConfigGE4002 { get; set; }
        public bool ProxConfigAWID { get; set; }
        public bool SmartCard14443UID { get; set; }
        public bool SmartCard14443MiFare { get; set; }
        public bool SmartCard14443MiFarePlus { get; set; }
        public bool SmartCard14443NOC { get; set; }
        public bool SmartCard15693IClassSE { get; set; }
        public bool SmartCard15693UID { get; set; }
        public bool SmartCardIClassUID { get; set; }
        public PivConfigs PIVConfig { get; set; }
        public bool IClassFormat { get; set; }

        public bool MagCardTrack1Enabled { get; set; }
        public bool MagCardTrack2Enabled { get; set; }
        public bool MagCardTrack3Enabled { get; set; }
        public bool MagCardLowPowerEnabled { get; set; }

        public int BacklightTimeout { get; set; }
        public KeypadOutputFormats KeypadOutputFormat { get; set; }
        public int KeypadFacility { get; set; }
        public int Code { get; set; }
        public int KeysToBuffer { get; set; }
        public int KeystrokeTimeout { get; set; }
        public int PinLength { get; set; }
        public bool PinEnabled { get; set; }

        public bool AntiTailgateEnabled { get; set; }
        
        public Failures GatewayCommFailure { get; set; }
        public Failures TamperFailure { get; set; }
        public bool InvalidCardAuditEnabled { get; set; }

        /// <summary>
        /// Both schedule arrays are nullable, so iterate them with a null check or a fallback such
        /// as ?? Array.Empty.
        /// </summary>
        public EngageScheduleDurationItem[]? ScheduleDurations { get; set; }
        public AutoUnlockScheduleItem[]? AutoUnlockSchedules { get; set; }
        public EngageReaderHolidayItem[] ReaderHolidays { get; set; }
        [GeneratorIgnore]
        public EngageReaderStatusItem? Status { get; set; }
    }

    public class AutoUnlockScheduleItem
    {
        public TimeSpan StartTime { get; set; }
        public int DayMask { get; set; }
        public AutoUnlockActions Action { get; set; }
    }

    public class EngageReaderStatusItem
    {
        /// <summary>
        /// Every flag is bool?, so null stays distinct from false: for a null IsOnline, both
        /// IsOnline == true and IsOnline == false evaluate false.
        /// </summary>
        public bool? IsOnline { get; set; }
        public string? LinkStatus { get; set; }

        public bool? IsDoorForcedOpen { get; set; }
        public bool? IsDoorHeldOpen { get; set; }
        public bool? IsPassage { get; set; }

        public bool? IsLowBattery { get; set; }
        public bool? IsCriticalBattery { get; set; }

        public bool? IsDoorOpen { get; set; }
        public bool? IsDeadboltExtended { get; set; }

        public bool? IsKeyOverrideActive { get; set; }

        public bool? IsFdrActive { get; set; }

        public bool? IsTampered { get; set; }
        public bool? IsMagneticTampered { get; set; }
        /// <summary>
        /// Battery level, signal quality and transfer percentage are strings, so any numeric
        /// comparison has to parse them first.
        /// </summary>
        public string? BatteryLevel { get; set; }
        public string? SignalQuality { get; set; }

        /// <summary>
        /// FirmwareUpdateStatus is the only status member marked GeneratorIgnore.
        /// </summary>
        [GeneratorIgnore]
        public string? FirmwareUpdateStatus { get; set; }
        public string? FirmwareTransferCompletePercentage { get; set; }
        public DateTime? FirmwareUpdateCancelTime { get; set; }
        public DateTime? FirmwareUpdateCompletionTime { get; set; }
        public DateTime? FirmwareUpdateStartTime { get; set; }
    }

    /// <summary>
    /// StartingAt is a TimeSpan while EndingAtMinutes is a plain int, so the two ends are held in
    /// different types; any comparison must convert one of them, e.g. StartingAt.TotalMinutes is
    /// 510 for 08:30.
    /// </summary>
    public class EngageScheduleDurationItem
    {
        public int DayMask { get; set; }
        public TimeSpan StartingAt { get; set; }
        public int EndingAtMinutes { get; set; }
    }

    public class EngageReaderHolidayItem
    {
        /// <summary>
        /// Nothing here checks that EndingDate is not before StartingDate; both default to
        /// DateTime.MinValue.
        /// </summary>
        public DateTime StartingDate { get; set; }
        public DateTime EndingDate { get; set; }
        public AutoUnlockActions Action { get; set; }
    }
}
