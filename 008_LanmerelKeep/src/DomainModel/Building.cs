/*
 * Stores a building as a keep object with a mailing address and an array of coordinates.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class Building : KeepObject
    {
        public MailingAddress Address { get; set; }

        public double[] Coordinates { get; set; }
    }
}
