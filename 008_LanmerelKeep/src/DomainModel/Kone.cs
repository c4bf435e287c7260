using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Defines no peripheral limits of its own, so GetMaxPeripheral comes from DorveviaDownstream.
    /// </summary>
    public class Kone : DorveviaDownstream
    {
        public string IpAddress { get; set; }
        public int Port { get; set; }
    }
}
