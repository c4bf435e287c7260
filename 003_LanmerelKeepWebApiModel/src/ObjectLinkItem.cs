/*
 * Link to another object by key and common name, with a relation label, an href and BSON metadata
 * bytes, and built by BaseInfo.AsObjectLink.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class ObjectLinkItem
    {
        [GeneratorIgnore]
        public String Href { get; set; }

        public String LinkedObjectKey { get; set; }

        public String CommonName { get; set; }

        public String Relation { get; set; }

        public Byte[] MetaDataBson { get; set; }
    }
}
