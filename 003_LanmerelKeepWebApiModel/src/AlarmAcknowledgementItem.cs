/*
 * Holds one acknowledgement of an alarm: whether it closes the event, a comment, an image flag,
 * its time and the acknowledging user link.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// A single alarm acknowledgement.
    /// </summary>
    public class AlarmAcknowledgementItem
    {
        [GeneratorIgnore]
        public String Key {get;set;}

        public Boolean CloseEvent { get; set; }

        public String Comment { get; set; }

        public Boolean HasImage { get; set; }

        public DateTime? CreatedOn { get; set; }

        public ObjectLinkItem User { get; set; }
    }
}
