/*
 * Passthrough message carrying sequence number, type and string data; stored fields without a
 * matching property are skipped on BSON deserialization.
 */
namespace Lanmerel.Keep.Dorvevia.Models
{
    [MongoDB.Bson.Serialization.Attributes.BsonIgnoreExtraElements]
    public class OsdpPassthroughCommand
    {
        public int SequenceNumber { get; set; }
        public OsdpMessageType MessageType { get; set; }
        public string Data { get; set; }
    }
}
