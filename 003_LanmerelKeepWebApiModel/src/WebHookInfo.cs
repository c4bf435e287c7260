using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// Alarm action that posts to Url, using the chosen authentication method.
    /// </summary>
    public class WebHookInfo : AlarmActionInfo
    {
        public String Url { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }

        public AuthenticationMethods AuthenticationMethod { get; set; }

        /// <summary>
        /// Same meaning as on CustomEventDestinationInfo.
        /// </summary>
        public Boolean IncludeLinkedObjects { get; set; }

        /// <summary>
        /// The last time a failure was encountered while delivering to this Event Destination.
        /// </summary>
        public DateTime? LastFailedOn { get; set; }

        /// <summary>
        /// The total number of failed attempts to deliver Events to this Event Destination since it was last enabled.
        /// </summary>
        public Int32? FailedCount {  get; set; }
    }
}
