/*
 * Exposes the linked controller's id, read from ObjectLinks. Because of BsonIgnore the value is
 * never stored, and assignments to it are discarded.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Linq;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Downstream : KeepObject
    {
        [BsonIgnore]
        public ObjectId ControllerId
        {
            get
            {
                // No "Controller" link gives ObjectId.Empty. More than one such link makes
                // SingleOrDefault throw.
                return ObjectLinks.SingleOrDefault(x => x.Relation == "Controller")?.LinkedObjectId ?? ObjectId.Empty;
            }
            set
            {
            }
        }

        public virtual int GetMaxPeripheral(Type type)
        {
            return 0;
        }
    }
}
