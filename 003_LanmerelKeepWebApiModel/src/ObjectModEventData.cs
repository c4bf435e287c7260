/*
 * Payload for an object modification event: the client device, a common name, an action and type
 * names, the acting user, Item snapshots before and after, related object links and a batch id.
 * Key and Href are left out of generated C# code.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class ObjectModEventData
    {
        public String ClientDeviceId { get; set; }
        public String CommonName { get; set; }
        public String Action { get; set; }

        /// <summary>
        /// Link to the original event data as supplied by the event source.
        /// </summary>
        [GeneratorIgnore]
        public string Href { get; set; }

        [GeneratorIgnore]
        public string Key { get; set; }

        public String[] Types { get; set; }

        public ObjectLinkItem User { get; set; }

        public Item BeforeData { get; set; }

        public Item AfterData { get; set; }

        public ObjectLinkItem[] RelatedObjects { get; set; }

        public string BatchId { get; set; }
    }
}
