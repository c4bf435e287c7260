/*
 * Defines an event type by message templates, priority, acknowledgement requirement and a
 * non-logging flag.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System.Linq;

namespace Lanmerel.Keep.DomainModel
{
    public class EventType : KeepObject
    {
        /// <summary>
        /// Read from the single "App" link, or ObjectId.Empty without one; more than one such link
        /// makes SingleOrDefault throw, the setter discards values, and BsonIgnore keeps it out of
        /// stored documents.
        /// </summary>
        [BsonIgnore]
        public ObjectId SourceAppId
        {
            get => ObjectLinks.SingleOrDefault(x => x.Relation == nameof(App))?.LinkedObjectId ?? ObjectId.Empty;
            set { }
        }

        public string MessageTemplateLong { get; set; }

        public string MessageTemplateShort { get; set; }

        public int Priority { get; set; }

        public bool RequiresAcknowledgement { get; set; }

        public bool NonLogging { get; set; }
    }
}
