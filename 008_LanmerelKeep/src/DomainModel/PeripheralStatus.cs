/*
 * Status records for readers, inputs and outputs, which share one empty base so they can be stored
 * polymorphically.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// RootClass stores the full class chain as the discriminator, and BsonKnownTypes registers the
    /// three subclasses so each stored status deserializes to the right one.
    /// </summary>
    [BsonDiscriminator(RootClass = true)]
    [BsonKnownTypes(typeof(ReaderStatus), typeof(InputStatus), typeof(OutputStatus))]
    public class PeripheralStatus
    {     
    }
    public class ReaderStatus: PeripheralStatus
    {
        public string Mode { get; set; }
        public bool? IsTampered { get; set; }
        public string TamperMessage { get; set; }
        public bool? DoorForcedOpen { get; set; }
        public bool? DoorHeldOpen { get; set; }
        public bool? DoorContactFaulted { get; set; }
        public string DoorContactMessage { get; set; }
        public bool? RexFaulted { get; set; }
        public string RexMessage { get; set; }
    }

    public class InputStatus : PeripheralStatus
    {
        public bool? IsActivated { get; set; }
        public bool? IsFaulted { get; set; }
        public string FaultMessage { get; set; }
    }

    public class OutputStatus : PeripheralStatus
    {
        public bool? IsActivated { get; set; }
        /// <summary>
        /// This is a plain bool, unlike the nullable flags elsewhere here, so it is false rather
        /// than null when unset.
        /// </summary>
        public bool IsFaulted { get; set; }
        public string FaultMessage { get; set; }
    }


}
