/*
 * Keeps three node properties as one JSON object in the inherited Values string rather than in
 * fields. Each getter parses the whole of Values and returns one member; when Values is null it
 * parses a small fallback literal instead. Each setter reads the other two through their getters
 * and writes all three back, so any setter on a new instance also stores the defaults for the
 * rest.
 */
using System;

using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;

namespace Keep.Zenitel.Model
{
    public class ZenitelNodeInfo : GenericInfo
    {
        public ZenitelNodeInfo()
        {
            this.TypeName = this.GetType().Name;
        }

        public string MacAddress
        {
            get { return JsonConvert.DeserializeAnonymousType((Values ?? "{'MacAddress':''}"), new { MacAddress = string.Empty }).MacAddress; }
            set { Values = JsonConvert.SerializeObject(new { MacAddress = value, SourceNode, LastPing }); }
        }

        public UInt16 SourceNode
        {
            get { return JsonConvert.DeserializeAnonymousType((Values ?? "{'SourceNode': 0}"), new { SourceNode = (UInt16)0 }).SourceNode; }
            set { Values = JsonConvert.SerializeObject(new { MacAddress, SourceNode = value, LastPing }); }
        }

        public DateTime LastPing
        {
            // With null Values the fallback text yields DateTime.MinValue; the UtcNow in the
            // prototype only fixes the member's type.
            get { return JsonConvert.DeserializeAnonymousType((Values ?? "{'LastPing': \"0001-01-01T00:00:00\"}"), new { LastPing = DateTime.UtcNow }).LastPing; }
            set { Values = JsonConvert.SerializeObject(new { MacAddress, SourceNode, LastPing = value }); }
        }
    }
}
