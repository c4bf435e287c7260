/*
 * Mobile app records: a platform app linked to its app, an App subtype that adds nothing, and a
 * device endpoint.
 */
using System.Linq;

namespace Lanmerel.Keep.DomainModel
{
    public class MobilePlatformApp : KeepObject
    {
        public string Platform { get; set; }
        public string AmazonResourceName { get; set; }
        public bool IsSandboxed { get; set; }

        /// <summary>
        /// Not stored; derived from the link whose Relation is "MobileApp". With no such link it
        /// gives ObjectId.Empty, never null, despite the nullable type. Two such links make
        /// SingleOrDefault throw.
        /// </summary>
        [MongoDB.Bson.Serialization.Attributes.BsonIgnore]
        public MongoDB.Bson.ObjectId? AppId => ObjectLinks.SingleOrDefault(l => l.Relation == "MobileApp")?.LinkedObjectId ?? MongoDB.Bson.ObjectId.Empty;
    }

    public class MobileApp : App
    {
    }

    public class MobilePlatformAppEndpoint : KeepObject
    {
        public string DeviceName { get; set; }
        public string DeviceToken { get; set; }
        public string AmazonResourceName { get; set; }
    }
}
