/*
 * A reduced view of an event message: its ids, both message texts, publish time and source id.
 */
using MongoDB.Bson;
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class EventMessageSummary
    {
        public ObjectId Id { get; set; }
        public ObjectId InFolderId { get; set; }

        public string MessageLong { get; set; }

        public string MessageShort { get; set; }
        public DateTime PublishedOn { get; set; }
        public ObjectId EventSourceId { get; set; }
    }
}
