/*
 * Maps configuration records to MongoDB. Each Configuration ties an instance id and a System
 * string to one polymorphic ConfigurationSetting, whose four listed subclasses are stored with a
 * type discriminator.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;

namespace Lanmerel.Keep.DomainModel {
    /// <summary>
    /// Inherited = true makes every subclass skip unknown stored fields when read instead of
    /// failing.
    /// </summary>
    [BsonIgnoreExtraElements(Inherited = true)]
    [BsonDiscriminator(RootClass = true)]
    [BsonKnownTypes(typeof(SamlSpConfiguration), typeof(SamlIdPConfiguration), typeof(OrigoCustomerConfiguration), typeof(HolidayTypesConfiguration))]
    public class ConfigurationSetting {
        public ConfigurationSetting() {
        }
    }

    public class Configuration {
        public ObjectId Id { get; set; }

        public ObjectId InstanceId { get; set; }

        public string System { get; set; }

        public ConfigurationSetting Setting { get; set; }
    }
}
