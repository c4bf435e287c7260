/*
 * Base type for contact entries; its discriminator attributes let MongoDB store and reload the
 * three listed subtypes polymorphically.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    [BsonDiscriminator(RootClass = true)]
    [BsonKnownTypes(typeof(MailingAddress), typeof(Phone), typeof(EmailAddress))]
    public class Address
    {
        public ObjectId Id { get; set; }

        public bool IsPrivate { get; set; }

        public string Type { get; set; }
    }
}
