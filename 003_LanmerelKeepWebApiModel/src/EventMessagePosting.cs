using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// An EventMessage represents a single message or alarm observed in the 
    /// system.  The message will be timestamped and will include any relevant links.
    /// </summary>
    public class EventMessagePosting 
    {
        /// <summary>
        /// Posting shape for a new event; the server fills in priority, messages and the published
        /// time.
        /// </summary>
        public DateTime OccurredOn { get; set; }

        public String AppKey { get; set; }

        /// <summary>
        /// Names the event type by moniker instead of by key.
        /// </summary>
        public MonikerItem EventTypeMoniker { get; set; }

        public ObjectLinkItem[] RelatedObjects { get; set; }

        public String EventDataBsonBase64 { get; set; }
    }
}
