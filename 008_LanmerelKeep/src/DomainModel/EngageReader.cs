/*
 * Holds the full stored configuration and reported status of an Engage reader. Because it extends
 * EngageDevice, it inherits the duplicate-serial check run on add. Settings are plain values that
 * keep the C# defaults (0, false, null) until assigned. Schedules, schedule durations and holidays
 * are fixed-size slot arrays of the companion types, and live state sits in a separate
 * EngageReaderStatus object. Nothing in these classes checks ranges or consistency between fields.
 */
using MongoDB.Driver;

using Lanmerel.Keep.WebApi;
namespace Lanmerel.Keep.DomainModel
{
    using System;

    using MongoDB.Bson;

    public class EngageReader : EngageDevice
    {
        [NoUpdate]
        public string LinkId { get; set; }

        public EngageLockTypes EngageLockType { get; set; }

        public LockOperationTypes Type { get; set; }
        public int Relock { get; set; }
        public int CentralDecisionTimeout { get; set; }
        public int CredentialSectorNumber { get; set; }
        public int JaguarSectors { get; set; }
        public int LockId { get; set; }

        /// <summary>
        /// GroupIds has no initializer and stays null until assigned, unlike the slot arrays below.
        /// </summary>
        public int[] GroupIds { get; set; }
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

        public string DstStart { get; set; }

        public string DstEnd { get; set; }

        public string ImmediateWiFiAlertEnabled { get; set; }

        public string[] IndividualWiFiImmediateAlertSelection { get; set; }

        public string FirmwareAddress { get; set; }

        /// <summary>
        /// This time and FirmwareImplementUpdateTime are not nullable, so an unset value reads as
        /// DateTime.MinValue rather than null.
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

        public EngageReaderStatus Status { get; set; }

        /// <summary>
        /// A new reader starts with 16 schedule slots, all null, so code that reads them must skip
        /// empty slots; assigning another array changes the slot count.
        /// </summary>
        public AutoUnlockSchedule[] AutoUnlockSchedules { get; set; } = new AutoUnlockSchedule[16];

        /// <summary>
        /// Also starts with 16 null slots; each entry pairs a day mask with a start time and an end
        /// in minutes.
        /// </summary>
        public EngageScheduleDuration[] ScheduleDurations { get; set; } = new EngageScheduleDuration[16];

        /// <summary>
        /// The holiday table starts with 32 null slots, twice as many as each schedule table.
        /// </summary>
        public EngageReaderHoliday[] ReaderHolidays { get; set; } = new EngageReaderHoliday[32];
    }

    /// <summary>
    /// One auto-unlock entry made of a time of day, an integer day mask and an action; no range is
    /// checked here.
    /// </summary>
    public class AutoUnlockSchedule
    {
        public TimeSpan StartTime { get; set; }
        public int DayMask { get; set; }
        public AutoUnlockActions Action { get; set; }
    }

    /// <summary>
    /// A holiday period with its action; nothing here requires EndingDate to fall after
    /// StartingDate.
    /// </summary>
    public class EngageReaderHoliday
    {
        public DateTime StartingDate { get; set; }

        public DateTime EndingDate { get; set; }

        public AutoUnlockActions Action { get; set; }
    }

    /// <summary>
    /// Each bool? stays null until a value is set, which keeps an unknown state apart from false.
    /// </summary>
    public class EngageReaderStatus
    {
        public bool? IsOnline { get; set; }

        public string LinkStatus { get; set; }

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
        /// Battery level, signal quality and transfer percentage are kept as text, so a numeric
        /// comparison needs parsing first.
        /// </summary>
        public string BatteryLevel { get; set; }

        public string SignalQuality { get; set; }

        public string FirmwareUpdateStatus { get; set; }

        public string FirmwareTransferCompletePercentage { get; set; }

        /// <summary>
        /// These firmware times are nullable, so each can stay null until it is set.
        /// </summary>
        public DateTime? FirmwareUpdateCancelTime { get; set; }

        public DateTime? FirmwareUpdateCompletionTime { get; set; }

        public DateTime? FirmwareUpdateStartTime { get; set; }
    }
}
