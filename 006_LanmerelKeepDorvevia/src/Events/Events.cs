/*
 * Defines JSON-serializable event records rooted at DorveviaEvent, which holds the controller name
 * and two timestamps whose DateTimeKind is cleared on assignment. Subclasses add fields such as
 * Downstream and Reader plus a status, reason or code. Intermediate classes such as AccessEvent,
 * DownstreamEvent, SystemEvent, InputEvent, OutputEvent, ReaderMode and ReaderRexStatus let
 * related kinds share fields. Some subclasses add no members, so only their runtime type sets them
 * apart from their parent, and Newtonsoft attributes drop null optional values or keep fields out
 * of the output.
 */
using Newtonsoft.Json;
using System;

namespace Lanmerel.Keep.Dorvevia.Events
{
    /// <summary>
    /// Not related by inheritance to CommandEventModel, yet it repeats the same Controller and
    /// timestamp members with the same setter logic. A change to the time handling in one class is
    /// not picked up by the other.
    /// </summary>
    public class DorveviaEvent
    {
        public string Controller { get; set; }
        private DateTime _messageTime;
        /// <summary>
        /// Stores the assigned ticks with Kind Unspecified. The != test ignores Kind, so a value
        /// with equal ticks but a different Kind leaves the field untouched.
        /// </summary>
        public DateTime MessageTime
        {
            get => _messageTime;
            set
            {
                if (value != _messageTime)
                {
                    _messageTime = DateTime.SpecifyKind(value, DateTimeKind.Unspecified);
                }
            }
        }
        private DateTime _messageTimeUtc;
        /// <summary>
        /// Same handling as MessageTime: whatever the name says, nothing here converts to UTC, and
        /// the stored Kind is Unspecified.
        /// </summary>
        public DateTime MessageTimeUTC
        {
            get => _messageTimeUtc;
            set
            {
                if (value != _messageTimeUtc)
                {
                    _messageTimeUtc = DateTime.SpecifyKind(value, DateTimeKind.Unspecified);
                }
            }
        }
    }

    /// <summary>
    /// Shared fields for the access records below. Subclasses add a facility code, authentication
    /// details or raw hex values.
    /// </summary>
    public class AccessEvent : DorveviaEvent
    {
        public string Downstream { get; set; }
        public string Reader { get; set; }
        public string Person { get; set; }
        public int FloorNumber { get; set; }
        public long EncodedCardNumber { get; set; }
        public string DisplayedCardNumber { get; set; }
        public string Reason { get; set; }
        public bool PinOnly { get; set; }
        /// <summary>
        /// Nullable, and unlike ElevatorCab it has no ignore setting, so a missing expiry is
        /// written as null.
        /// </summary>
        public DateTime? CardExpiryDate { get; set; }

        /// <summary>
        /// Omitted from the JSON when null, so records with no cab have no ElevatorCab key.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? ElevatorCab { get; set; }
    }

    public class AccessCardFull : AccessEvent
    {
        public int FacilityCode { get; set; }
    }

    public class AccessCardIdAAM : AccessEvent
    {        
        public string AuthenticationModule { get; set; }
        public string AuthenticationData { get; set; }
        public string AuthenticationErrorMessage { get; set; }
    }

    /// <summary>
    /// Derives from AccessCardFull to keep FacilityCode. Because C# allows only one base class, it
    /// repeats the three authentication properties of AccessCardIdAAM, so keep both sets in step
    /// when editing either.
    /// </summary>
    public class AccessCardFullAAM : AccessCardFull
    {
        public string AuthenticationModule { get; set; }
        public string AuthenticationData { get; set; }
        public string AuthenticationErrorMessage { get; set; }
    }

    /// <summary>
    /// Adds no members, so its JSON matches AccessEvent and only the runtime type distinguishes
    /// them.
    /// </summary>
    public class AccessGrantedEvent : AccessEvent
    {
    }

    public class InvalidCardFormat : AccessEvent
    {
        public string HexValues { get; set; }
    }

    public class DoorEvent : DorveviaEvent
    {
        public string Downstream { get; set; }
        public string Reader { get; set; }
        public string DoorContactStatus { get; set; }
        /// <summary>
        /// Held beside DoorContactStatus, so a single record shows both the old and the new contact
        /// state.
        /// </summary>
        public string PreviousDoorContactStatus { get; set; }
        public string DoorForcedOpenStatus { get; set; }
        public string DoorHeldOpenStatus { get; set; }
    }

    public class DownstreamEvent : DorveviaEvent
    {
        public string Downstream { get; set; }
    }

    public class DownstreamCommEvent : DownstreamEvent
    {
        public string Status { get; set; }
        public string Reason { get; set; }
        public string ReportedVersion { get; set; }
    }

    /// <summary>
    /// Adds nothing to DownstreamEvent and is distinguished only by its type.
    /// </summary>
    public class DownstreamFirmware : DownstreamEvent
    {
    }

    public class DownstreamCabinetTamper : DownstreamEvent
    {
        public string Status { get; set; }
    }

    public class DownstreamPowerTamper : DownstreamEvent
    {
        public string Status { get; set; }
    }

    public class ScheduleEvent : DorveviaEvent
    {
        public string Schedule { get; set; }
        public string Status { get; set; }
    }

    public class ProcedureEvent : DorveviaEvent
    {
        public string Procedure { get; set; }
        public string Status { get; set; }
    }

    public class InputEvent : DorveviaEvent
    {
        public string Downstream { get; set; }
        public string Input { get; set; }
        public string Status { get; set; }
    }

    public class FaultedInput : InputEvent
    {
        public string Diagnostics { get; set; }
    }

    public class RexEvent : DorveviaEvent
    {
        public string Downstream { get; set; }
        public string Reader { get; set; }
        public string Reason { get; set; }
        public int RexNumber { get; set; }
    }

    public class ElevatorEvent : DorveviaEvent
    {
        public string Downstream { get; set; }
        public string Reader { get; set; }
        public string Reason { get; set; }
        public int FloorNumber { get; set; }
    }

    public class ControllerBatteryStatus : DorveviaEvent
    {
        public string FaultStatus { get; set; }
        public string BatteryStatus { get; set; }
    }

    public class ControllerTamperStatus : DorveviaEvent
    {
        public string Status { get; set; }
    }

    public class ReaderMode : DorveviaEvent
    {
        public string Downstream { get; set; }
        public string Reader { get; set; }
        public string Mode { get; set; }
        public string PreviousMode { get; set; }
    }

    /// <summary>
    /// Carries both a numeric FloorNumber and a string Floor, each set on its own; nothing here
    /// keeps them consistent.
    /// </summary>
    public class ReaderElevatorFloorStatus : DorveviaEvent
    {
        public string Downstream { get; set; }
        public string Reader { get; set; }
        public int FloorNumber { get; set; }
        public string PreviousStatus { get; set; }
        public string Status { get; set; }
        public string Floor { get; set; }
    }

    /// <summary>
    /// Same members as ReaderMode; only the type differs.
    /// </summary>
    public class TemporaryReaderMode : ReaderMode { }
 
    /// <summary>
    /// Adds nothing to DorveviaEvent and serves as the common base for PowerUpDiagnostics, HostComm
    /// and ConfigurationSaved.
    /// </summary>
    public class SystemEvent : DorveviaEvent
    {
    }

    /// <summary>
    /// Eight independent flags, each written as a JSON boolean. Nothing prevents several of them
    /// from being true in one record.
    /// </summary>
    public class PowerUpDiagnostics : SystemEvent
    {
        public bool LossOfLock { get; set; } 
        public bool LossOfClock { get; set; }
        public bool ExternalReset { get; set; }
        public bool PowerOnReset { get; set; }
        public bool WatchdogTimer { get; set; } 
        public bool Software { get; set; } 
        public bool LowVoltage { get; set; } 
        public bool Fault { get; set; }
    }

    public class HostComm : SystemEvent
    {
        public string Status { get; set; }
    }

    public class ConfigurationSaved : SystemEvent
    {
        public string Configuration { get; set; }
    }

    public class ReaderRexStatus : DorveviaEvent
    {
        public string Downstream { get; set; }
        public string Reader { get; set; }
        public string Status { get; set; }
        public string Rex { get; set; }
        /// <summary>
        /// Kept out of the JSON and nullable, so the previous numeric status stays in memory only,
        /// and null means none was set, while Status carries the text.
        /// </summary>
        [JsonIgnore]
        public int? PreviousStatus { get; set; }
    }

    public class FaultedReaderRexStatus : ReaderRexStatus
    {
        public string Diagnostics { get; set; }
    }

    public class OutputEvent : DorveviaEvent
    {
        public string Downstream { get; set; }
        public string Output { get; set; }
        public string Status { get; set; }
    }

    public class FaultedOutput : OutputEvent
    {
        public string Diagnostics { get; set; }
    }

    public class ReaderTamper : DorveviaEvent
    {
        public string Downstream { get; set; }
        public string Reader { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// MultipleOccupancy and Occupancy are set independently; nothing ties the flag to the count.
    /// </summary>
    public class AreaStatus : DorveviaEvent
    {
        public string Status { get; set; }
        public string Area { get; set; }
        public bool MultipleOccupancy { get; set; }
        public int Occupancy { get; set; }
    }

    public class TriggerStatus : DorveviaEvent
    {
        public string Status { get; set; }
        public string Trigger { get; set; }
    }

    public class TriggerVariableStatus : DorveviaEvent
    {
        public string Status { get; set; }
        public string TriggerVariable { get; set; }
    }

    public class SchlageEvent : DorveviaEvent
    {
        public string Downstream { get; set; }
        public string Reader { get; set; }
        public string Feature { get; set; }
        public string Status { get; set; }
    }

    public class UseLimitChange : DorveviaEvent
    {
        public long EncodedCardNumber { get; set; }
        public int NewUseLimit { get; set; }
    }

    /// <summary>
    /// These raw short codes are written as JSON numbers without translation to text, unlike the
    /// string Status fields of the other records.
    /// </summary>
    public class AcrExtendedFeatureStatus : DorveviaEvent
    {
        public string Downstream { get; set; }
        public string Reader { get; set; }
        public short FeatureType { get; set; }
        public short FeaturePoint { get; set; }
        public short Status { get; set; }
        public short PreviousStatus { get; set; }
        public short TransactionCode { get; set; }
        public short HardwareType { get; set; }
    }

    public class OtisDecEvent : DorveviaEvent
    {
        public string Downstream { get; set; }
        public string Reader { get; set; }
        public string Status { get; set; }
    }

    public class AcrExtendedFeatureStateless : DorveviaEvent
    {
        public short FeatureType { get; set; }
        public short HardwareType { get; set; }
        /// <summary>
        /// Newtonsoft writes byte arrays as Base64 strings, so these two fields appear as text in
        /// the JSON, and null arrays appear as null.
        /// </summary>
        public byte[] ExtendedFeatureData { get; set; }
        public byte[] ExtendedFeatureStatus { get; set; }
    }

    public class OsdpSecureChannelEvent : DorveviaEvent
    {
        public string Downstream { get; set; }
        public string Reader { get; set; }
        public string Status { get; set; }
    }
}
