/*
 * Stores destination dispatch settings polymorphically with the MongoDB driver: the empty base
 * class anchors the type hierarchy and each subclass adds its own fields.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// RootClass together with BsonKnownTypes lets the driver write a type discriminator and
    /// rebuild the listed subclass when a value is read through the base type.
    /// </summary>
    [BsonDiscriminator(RootClass = true)]
    [BsonKnownTypes(typeof(OtisDestinationDispatchSettings),
        typeof(ThyssenKruppDestinationDispatchSettings),
        typeof(KoneDestinationDispatchSettings),
        typeof(MitsubishiDestinationDispatchSettings))]
    [BsonIgnoreExtraElements]
    public class DestinationDispatchSettings
    {
    }

    public class OtisDestinationDispatchSettings : DestinationDispatchSettings
    {
        public bool IsOtisPrimaryController { get; set; }
        public int FloorOffset { get; set; }
        public bool HasFrontAndRearFloors { get; set; }
    }
}
