/*
 * Names the resource type; each request class creates one by default.
 */
using Newtonsoft.Json;

namespace Lanmerel.Keep.Origo
{
    public class OrigoMeta
    {
        public string resourceType { get; set; }

    }
}
