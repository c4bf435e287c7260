/*
 * Models a published event with its app and type ids, priority, rendered messages,
 * acknowledgements, raw data and optional expiry. EventDateTime stores an occurrence time as
 * separate date and time-of-day parts and converts to and from DateTime implicitly.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class EventMessage : KeepObject
    {
        public DateTime PublishedOn { get; set; }

        public ObjectId AppId { get; set; }

        public ObjectId EventTypeId { get; set; }

        public string ClientDeviceId { get; set; }

        public EventDateTime OccurredOn { get; set; }

        public int Priority { get; set; }

        public string MessageShort { get; set; }
        public string MessageLong { get; set; }

        public bool RequiresAcknowledgement { get; set; }

        /// <summary>
        /// Starts as an empty array, so a new message has no acknowledgements rather than null.
        /// </summary>
        public AlarmAcknowlegement[] AlarmAcknowledgements { get; set; } = new AlarmAcknowlegement[0];

        public BsonDocument EventData { get; set; }

        public DateTime? ExpiresOn { get; set; }

        /// <summary>
        /// Whether a retention policy for the given priority covers this event: the policy's
        /// priority is the highest event priority it applies to.
        /// </summary>
        public bool MatchesPriority(int priority) => Priority <= priority;
    }

    public class EventDateTime
    {
        public DateTime Date { get; set; }
        public TimeSpan Time { get; set; }

        public static implicit operator EventDateTime(DateTime d)
        {
            // Date keeps the full value, time included, while Time repeats its time of day.
            return new EventDateTime { Date = d, Time = d.TimeOfDay };
        }

        public static implicit operator DateTime(EventDateTime d)
        {
            // When Date's own time of day already equals Time, Date comes back unchanged;
            // otherwise Time replaces it, so Date at 08:00 with Time 09:30 gives the same day at
            // 09:30.
            return d.Date.TimeOfDay == d.Time ? d.Date : d.Date.Date.Add(d.Time);
        }
    }
}
