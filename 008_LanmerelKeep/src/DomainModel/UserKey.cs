/*
 * Holds a key and an IV as raw byte arrays under an ObjectId.
 */
using MongoDB.Bson;

namespace Lanmerel.Keep.DomainModel
{
    public class UserKey
    {
        public ObjectId Id { get; set; }
        public byte[] Key { get; set; }
        public byte[] IV { get; set; }
    }
}
