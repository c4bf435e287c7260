using System;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.ActiveDirectory.SignalR
{
    /// <summary>
    /// A object used to sent all the required data when the EventData is hit.
    /// </summary>
    public class EventDataEventArgs : EventArgs
    {
        /// <summary>
        /// Payload of the received event; this class never sets it, so it may be null.
        /// </summary>
        public EventMessageData Data { get; set; }
    }
}
