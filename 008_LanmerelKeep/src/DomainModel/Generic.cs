using MongoDB.Bson;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Runtime generation of Generic object.  
    /// Used when deserializing unknownobject types. (which we generally never do)
    /// Or when you just don't care...
    /// </summary>
    public class Generic : KeepObject
    {
        /// <summary>
        /// This will be the 'type' of the runtime generated type
        /// </summary>
        public string TypeName { get; set;}
        /// <summary>
        /// This will be the properties of the runtime type
        /// As they were serialized from the database.
        /// </summary>
        public BsonDocument Values { get; set; }
    }
}
