using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// Event destination; events are batched up to MaxBatchSize or BatchTimeout, whichever comes
    /// first, and failures are tracked.
    /// </summary>
    public class CustomEventDestinationInfo : BaseInfo
    {

        /// <summary>
        /// True if this Event Destination should be enabled: i.e. events should be sent to it.
        /// </summary>
        public Boolean Enabled { get; set; }

        /// <summary>
        /// The largest number of Events to do into a single request to this Event Destination.
        /// </summary>
        public Int32 MaxBatchSize { get; set; }

        /// <summary>
        /// The longest the system should wait before delivering a batch of events to this Destination when there are any number of events ready for delivery, but the MaxBatchSize is not yet reached.
        /// </summary>
        public Int32 BatchTimeout { get; set; }

        /// <summary>
        /// True if the Destination expects Event data to include the full surrounding data, which lead to the creation of the Event.
        /// </summary>
        /// <remarks>
        /// Generally speaking, Events occur around items in Keep, like a Cardholder or Door. By default, only a minimal "EventPointer" is sent with each Event, which
        /// includes a link to the related data at its source. Turning this option on instructs the Event Destination delivery queue to obtain and include the full
        /// surrounding data as well.
        /// </remarks>
        public Boolean IncludeLinkedObjects {  get; set; }

        /// <summary>
        /// The last time a failure was encountered while delivering to this Event Destination.
        /// </summary>
        public DateTime? LastFailedOn { get; set; }

        /// <summary>
        /// The total number of failed attempts to deliver Events to this Event Destination since it was last enabled.
        /// </summary>
        public Int32? FailedCount { get; set; }
    }
}
