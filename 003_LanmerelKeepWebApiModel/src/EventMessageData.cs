using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// An EventMessage represents a single message or alarm observed in the 
    /// system.  The message will be timestamped and will include any relevant links.
    /// </summary>
    /// <remarks>
    /// Event Messages have two short messages and one long one.  The short messages
    /// are generated quickly enough for standard API requests and as a result have limited
    /// context.  The long message is generated on demand and pulls in required context as 
    /// needed to make the message more acurate.  It is still affected by point in time so the
    /// correctness is subject to the latency of the context management.
    /// 
    /// Client must take care when holding onto EventMessages for any length of time
    /// as they do becomes stale.  The published on date/time can be used to identify how 
    /// fresh the information is.
    /// </remarks>
    [BsonIgnoreExtraElements]
    public class EventMessageData 
    {
        /// <summary>
        /// This id of the folder that contains the image.
        /// </summary>
        [GeneratorIgnore]
        public string InFolderKey { get; set; }

        /// <summary>
        /// Link to the original event data as supplied by the event source.
        /// </summary>
        [GeneratorIgnore]
        public string Href { get; set; }

        /// <summary>
        /// Device that raised the event.
        /// </summary>
        public String ClientDeviceId { get; set; }
        /// <summary>
        /// Acknowledgements made so far.
        /// </summary>
        public AlarmAcknowledgementItem[] AlarmAcknowledgements { get; set; }

        /// <summary>
        /// True if the event requires acknowledgement
        /// </summary>
        public Boolean RequiresAcknowledgement { get; set; }

        /// <summary>
        /// Server-assigned key, left out of generated code.
        /// </summary>
        [GeneratorIgnore]
        public String Key { get; set; }

        /// <summary>
        /// Key of the App that published this event.
        /// </summary>
        /// <example>
        /// 57637f45157755eb209d9026
        /// </example>
        public String AppKey { get; set; }
        /// <summary>
        /// The id of the type of message
        /// </summary>
        /// <example>
        /// 57638de8157755eb209d9055
        /// </example>
        public String EventTypeKey { get; set; }
        /// <summary>
        /// The priority of the message
        /// </summary>
        /// <remarks>
        /// Values can range from 0 to 999 with lower values being of higher priority
        /// </remarks>
        public int Priority { get; set; }
        /// <summary>
        /// The date the event occured.
        /// </summary>
        public DateTime OccurredOn { get; set; }
        /// <summary>
        /// The date the event was published.
        /// </summary>
        public DateTime PublishedOn { get; set; }
        /// <summary>
        /// The short version of the message
        /// </summary>
        public String MessageShort { get; set; }
        /// <summary>
        /// The long version of the message
        /// </summary>
        public String MessageLong { get; set; }
        /// <summary>
        /// Base64 encoded Bson that contains event specific information
        /// </summary>
        public String EventDataBsonBase64 { get; set; }
        /// <summary>
        /// List of tagged defined on the event.
        /// </summary>
        public String[] Tags { get; set; }

        /// <summary>
        /// Monikers name the event by namespace and nickname.
        /// </summary>
        public MonikerItem[] Monikers { get; set; }


        /// <summary>
        /// Objects the event concerns.
        /// </summary>
        public ObjectLinkItem[] ObjectLinks { get; set; }

        /// <summary>
        /// Virtual so a subclass may supply its own links; starts empty, not null.
        /// </summary>
        [GeneratorIgnore]
        public virtual List<Link> Links { get; set; } = new List<Link>();

    }
}
