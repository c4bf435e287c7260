/*
 * Pairs an EventMessageData value with a sequence of BaseInfo objects, both exposed as plain
 * settable properties.
 */
using System.Collections.Generic;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi
{
    public class EventMessagePayload
    {
        public EventMessageData eventMessage { get; set; }

        public IEnumerable<BaseInfo> relatedObjects { get; set; }
    }
}
