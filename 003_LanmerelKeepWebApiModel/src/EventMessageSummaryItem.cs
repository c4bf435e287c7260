using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// An EventMessage represents a single message or alarm observed in the 
    /// system.  The message will be timestamped and will include any relevant links.
    /// </summary>
    public class EventMessageSummaryItem 
    {
        /// <summary>
        /// Key and InfolderKey are excluded from generated code.
        /// </summary>
        [GeneratorIgnore]
        public String Key { get; set; }
        public string MessageLong { get; set; }
        public string MessageShort { get; set; }
        public DateTime PublishedOn { get; set; }
        /// <summary>
        /// Key of the event source.
        /// </summary>
        public string EventSourceKey { get; set; }
        [GeneratorIgnore]
        public string InfolderKey { get; set; }
    }
}
