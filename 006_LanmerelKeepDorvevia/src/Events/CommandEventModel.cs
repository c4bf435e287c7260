/*
 * Defines JSON-serializable command records: each subclass of CommandEventModel passes a fixed
 * label to the base constructor and adds properties naming what the command acted on. The base
 * class holds the fields every record shares: the controller, two timestamps whose DateTimeKind is
 * cleared on assignment, an optional rejection reason, and a PublishEvent flag that is kept out of
 * the JSON. An instance is filled in through its setters and serialized with Newtonsoft.Json, and
 * the attributes here decide which members reach the output.
 */
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System;
using System.Net.Http;

namespace Lanmerel.Keep.Dorvevia.Events
{
    /// <summary>
    /// Base for every command record. It has no parameterless constructor, so each subclass must
    /// pass its command label to the base constructor.
    /// </summary>
    public class CommandEventModel
    {
        /// <summary>
        /// Kept out of the JSON and starts as true, so a record is marked for publishing unless a
        /// caller clears the flag.
        /// </summary>
        [JsonIgnore]
        public bool PublishEvent { get; set; } = true;

        /// <summary>
        /// The only place CommandName is set, because its setter is private, so the label cannot be
        /// changed from outside after construction.
        /// </summary>
        public CommandEventModel(string commandName)
        {
            CommandName = commandName;
        }

        /// <summary>
        /// No constructor sets this, so it stays null until assigned, and Newtonsoft then writes it
        /// as null.
        /// </summary>
        public string Controller { get; set; }
        public string CommandName { get; private set; }
        private DateTime _messageTime;
        /// <summary>
        /// Keeps the clock reading but drops its Kind. A Utc or Local value is stored with the same
        /// ticks and Kind Unspecified, so under default settings Newtonsoft writes it with no Z or
        /// offset.
        /// </summary>
        public DateTime MessageTime
        {
            get => _messageTime;
            set
            {
                // DateTime equality compares ticks only, so a value with equal ticks but another
                // Kind is skipped; the stored copy is already Unspecified, so nothing changes.
                if (value != _messageTime)
                {
                    _messageTime = DateTime.SpecifyKind(value, DateTimeKind.Unspecified);
                }
            }
        }
        private DateTime _messageTimeUtc;
        /// <summary>
        /// Handled exactly like MessageTime: despite the name, nothing here converts to UTC, and
        /// the stored value is whatever was assigned, with Kind Unspecified.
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
        /// <summary>
        /// Left out of the JSON while null, so records without a reason carry no such key.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string RejectionReason { get; set; }
    }

    public class CardAddedEvent : CommandEventModel
    {
        /// <summary>
        /// The label becomes CommandName in the JSON. Newtonsoft writes no type name by default, so
        /// the label is what tells one record kind from another in the output.
        /// </summary>
        public CardAddedEvent() : base("Card Added/Updated") { }
        public long EncodedCardNumber { get; set; }
        /// <summary>
        /// This is a string here but a long in CardDeleted and ResetAntiPassBack, so the JSON value
        /// is quoted in this record and a bare number in those.
        /// </summary>
        public string DisplayedCardNumber { get; set; }
        public string Person { get; set; }
    }

    public class CardDeleted : CommandEventModel
    {
        public CardDeleted() : base("Card Deleted") { }
        public long EncodedCardNumber { get; set; }
        public long DisplayedCardNumber { get; set; }
        public string Person { get; set; }
    }

    public class ReaderModeSetEvent : CommandEventModel
    {
        public ReaderModeSetEvent() : base("Reader Mode Set") { }
        public string Reader { get; set; }
        public string Mode { get; set; }
    }
        
    public class SimualteCardEvent : CommandEventModel
    {
        public SimualteCardEvent() : base("Simulate Card Read") { }
        public string Reader { get; set; }
        public long EncodedCardNumber { get; set; }
        public string CardFormat { get; set; }
        public long FacilityCode { get; set; }
    }
   
    public class ActivateProcedureEvent : CommandEventModel
    {
        public ActivateProcedureEvent() : base("Activate Procedure") { }
        public string Procedure { get; set; }
    }

    public class CanceleProcedureEvent : CommandEventModel
    {
        public CanceleProcedureEvent() : base("Cancel Procedure") { }
        public string Procedure { get; set; }
    }
  
    public class ResetAntiPassBack : CommandEventModel
    {
        public ResetAntiPassBack() : base("Reset Anti-Passback") { }
        public long EncodedCardNumber { get; set; }
        public long DisplayedCardNumber { get; set; }
        public string Person { get; set; }
    }

    public class MomentarilyUnlockEvent : CommandEventModel
    {
        public MomentarilyUnlockEvent() : base("Momentarily Unlock Reader") { }
        public string Reader { get; set; }
    }

    public class ElevatorMomentarilyUnlockEvent : CommandEventModel
    {
        public ElevatorMomentarilyUnlockEvent() : base("Elevator Momentarily Unlock Reader") { }
        public string Reader { get; set; }
        public int Floor { get; set; }
    }
        
    /// <summary>
    /// Uses the same label as ACR115Command, so JSON from either class shows the same CommandName
    /// and the same Reader key.
    /// </summary>
    public class AccessControlReaderEvent : CommandEventModel
    {
        public AccessControlReaderEvent() : base("Access Control Reader Configured") { }
        public string Reader { get; set; }
    }

    public class TriggerConfiguredEvent : CommandEventModel
    {
        public TriggerConfiguredEvent() : base("Trigger Confidured") { }
        public string Trigger { get; set; }
    }
    
    public class InputPointEvent : CommandEventModel
    {
        public InputPointEvent() : base("Input Point Configured") { }
        public string Input { get; set; }
    }

    public class MonitorPointEvent : CommandEventModel
    {
        public MonitorPointEvent() : base("Monitor Point Configured") { }
        public string Input { get; set; }
    }

    public class DownstreamFirmwareEvent : CommandEventModel
    {
        public DownstreamFirmwareEvent() : base("Downstream Firmware Download") { }
        public string Downstream { get; set; }
    }

    public class TimeZoneEvent : CommandEventModel
    {
        public TimeZoneEvent() : base("Schedule Configured") { }
        public string Schedule { get; set; }
    }

    public class TimeZoneControl : CommandEventModel
    {
        public TimeZoneControl() : base("Schedule Control Command") { }
        public string Schedule { get; set; }
        public string Command { get; set; }
    }
 
    /// <summary>
    /// OutputPointEvent, OutputPointCommand and ControlPointConfigEvent all serialize a single
    /// Output key, so only their labels tell them apart.
    /// </summary>
    public class OutputPointEvent : CommandEventModel
    {
        public OutputPointEvent() : base("Output Point Configured") { }
        public string Output { get; set; }
    }

    public class OutputPointCommand : CommandEventModel
    {
        public OutputPointCommand() : base("Output Point Command") { }
        public string Output { get; set; }
    }

    public class ControlPointConfigEvent : CommandEventModel
    {
        public ControlPointConfigEvent() : base("Control Point Configured") { }
        public string Output { get; set; }
    }
 
    public class AccessLevelCommand : CommandEventModel
    {
        public AccessLevelCommand() : base("Access Level Configured") { }
        public string AccessLevel { get; set; }
    }

    /// <summary>
    /// Has the same shape as SetForcedOpenMask, a Reader and an Action, and differs only in its
    /// label.
    /// </summary>
    public class SetHeldOpenMask : CommandEventModel
    {
        public SetHeldOpenMask() : base("Held Open Mask") { }
        public string Reader { get; set; }
        public string Action { get; set; }
    }

    public class SetForcedOpenMask : CommandEventModel
    {
        public SetForcedOpenMask() : base("Forced Open Mask") { }
        public string Reader { get; set; }
        public string Action { get; set; }
    }
  
    public class HolidayEvent : CommandEventModel
    {
        public HolidayEvent() : base("Holiday Configured") { }
        public string Holiday { get; set; }
    }

    public class ACR115Command : CommandEventModel
    {
        /// <summary>
        /// Backing field for ACR. Its setter also copies the reader's CommonName into Reader, or
        /// null when ACR is set to null. Only Reader reaches the JSON because ACR is ignored, and
        /// setting Reader directly afterwards does not change ACR.
        /// </summary>
        private DorveviaReaderInfo acr;
        public ACR115Command() : base("Access Control Reader Configured") { }
        /// <summary>
        /// The reader configured; the event carries its name.
        /// </summary>
        [JsonIgnore]
        public DorveviaReaderInfo ACR { get => acr; set { acr = value; Reader = value?.CommonName; } }
        public string Reader { get; set; }
    }

    public class ReaderLEDEvent : CommandEventModel
    {
        public ReaderLEDEvent() : base("LED Settings Configured") { }
        public string Reader { get; set; }
    }

    public class CardFormatEvent : CommandEventModel
    {
        public CardFormatEvent() : base("Card Format Configured") { }
        public string CardFormat { get; set; }
    }
     
    public class HostResponseEvent : CommandEventModel
    {
        public HostResponseEvent() : base("Host Response Sent") { }
        public string Reader { get; set; }
        public long EncodedCardNumber { get; set; }
        /// <summary>
        /// Written as a JSON boolean next to the reader and the encoded card number.
        /// </summary>
        public bool GrantedAccess { get; set; }
    }

    public class TemporaryReaderModeEvent : CommandEventModel
    {
        public TemporaryReaderModeEvent() : base("Temporary Reader Mode Set") { }
        public string Reader { get; set; }
        public string Mode { get; set; }
    }

    public class SimualteKeyPressEvent : CommandEventModel
    {
        public SimualteKeyPressEvent() : base("Simulate Key Press") { }
        public string Reader { get; set; }
        public string Keys { get; set; }
    }
  
    public class KoneCabinAccessEvent: CommandEventModel
    {
        public KoneCabinAccessEvent() : base("KONE Cabin Access Configured") { }
        public string KoneCabinAccess { get; set; }
    }
  
    public class InputScannerEvent: CommandEventModel
    {
        public InputScannerEvent() : base("EOL Table Configured") { }
        public string EOLTable { get; set; }
    }
  
    public class OsdpPassthroughCommandEvent : CommandEventModel
    {
        public OsdpPassthroughCommandEvent() : base("OSDP Passthrough Sent") { }
        public string Reader { get; set; }
        public string Data { get; set; }
    }
}
