/*
 * Base for objects attached to a panel. The service and panel ids are not stored; they are read
 * from ObjectLinks by relation name.
 */
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.DomainModel
{
    public class BoschPanelPeripheral : KeepObject
    {
        [BsonIgnore]
        public ObjectId BoschServiceId
        {
            get => ObjectLinks.SingleOrDefault(x => x.Relation == "BoschService")?.LinkedObjectId ?? ObjectId.Empty;
            set { }
        }

        /// <summary>
        /// Same pattern as BoschServiceId, using the single "BoschPanel" link, or ObjectId.Empty
        /// when there is none.
        /// </summary>
        [BsonIgnore]
        public ObjectId BoschPanelId
        {
            get => ObjectLinks.SingleOrDefault(x => x.Relation == "BoschPanel")?.LinkedObjectId ?? ObjectId.Empty;
            set { }
        }

        public int Index { get; set; }
    }
}
