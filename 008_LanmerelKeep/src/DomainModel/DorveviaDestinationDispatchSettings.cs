/*
 * Per-vendor destination dispatch options that a controller can carry. The empty base class only
 * roots the hierarchy.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// The known types and RootClass let the MongoDB driver write a discriminator and read back the
    /// right subclass. Extra stored fields are skipped rather than failing the read.
    /// </summary>
    [BsonIgnoreExtraElements]
    [BsonKnownTypes(typeof(OtisDestinationDispatchSettings),
                    typeof(KoneDestinationDispatchSettings),
                    typeof(ThyssenKruppDestinationDispatchSettings))]
    [BsonDiscriminator(RootClass = true)]
    public class DestinationDispatchSettings
    {
    }

    public class OtisDestinationDispatchSettings : DestinationDispatchSettings
    {
        public bool IsOtisPrimaryController { get; set; }
        public int FloorOffset { get; set; }
        public bool HasFrontAndRearFloors { get; set; }
    }

    public class KoneDestinationDispatchSettings : DestinationDispatchSettings
    {
        public bool HasFrontAndRearFloors { get; set; }
        public int MaxElevatorCabinAccessConfigurations { get; set; }
    }

    public class ThyssenKruppDestinationDispatchSettings : DestinationDispatchSettings
    {
        public bool IsPrimary { get; set; }
        public bool HasFrontAndRearFloors { get; set; }
    }
}
