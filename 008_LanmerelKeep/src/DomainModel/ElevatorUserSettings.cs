/*
 * Per-user elevator settings, with one subclass per elevator vendor, each carrying its own card
 * holder flags. RootClass and BsonKnownTypes make MongoDB write a hierarchical discriminator, so a
 * document read as the base type comes back as the matching subclass.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    [BsonDiscriminator(RootClass = true)]
    [BsonKnownTypes(typeof(OtisElevatorUserSettings), typeof(KoneElevatorUserSettings), typeof(ThyssenKruppElevatorUserSettings))]
    public class ElevatorUserSettings
    {
        /// <summary>
        /// ObjectId of the controller record, common to every subclass.
        /// </summary>
        public ObjectId ControllerId { get; set; }
    }

    public class KoneElevatorUserSettings: ElevatorUserSettings
    {
        public KoneCardHolderFlags CardHolderFlags { get; set; }

        public KoneFloorDefaultType DefaultFloorType { get; set; }

        public int DefaultFloor { get; set; }

        public ObjectId KoneCabinAccessId { get; set; }
    }
    public class OtisElevatorUserSettings: ElevatorUserSettings
    {
        public OtisCardHolderFlags CardHolderFlags { get; set; }

        public OtisFloorDefaultType DefaultFloorType { get; set; }

        public int DefaultFloor { get; set; }
    }

    public class ThyssenKruppElevatorUserSettings: ElevatorUserSettings
    {
        public ThyssenKruppCardHolderFlags CardHolderFlags { get; set; }

        public int CarPreference { get; set; }
    }
}
