/*
 * Adds event message fields to KeepObjectUnwindObjectLinks, matching EventMessage except for the
 * app id, event type id and expiry.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class EventMessageUnwindObjectLinks : KeepObjectUnwindObjectLinks
    {
        public DateTime PublishedOn { get; set; }
        public string ClientDeviceId { get; set; }

        public EventDateTime OccurredOn { get; set; }

        public int Priority { get; set; }

        public string MessageShort { get; set; }
        public string MessageLong { get; set; }

        public bool RequiresAcknowledgement { get; set; }

        /// <summary>
        /// Starts as an empty array, so a new record has no acknowledgements rather than null.
        /// </summary>
        public AlarmAcknowlegement[] AlarmAcknowledgements { get; set; } = new AlarmAcknowlegement[0];

        public BsonDocument EventData { get; set; }
    }
}
