/*
 * Invitation request whose Action serializes under the UserAction URN, the only schema listed by
 * default; meta starts with no resource type.
 */
using Newtonsoft.Json;
using System;

namespace Lanmerel.Keep.Origo
{
    public class OrigoNewInvitationRequest
    {
        [JsonProperty("urn:hid:scim:api:ma:2.2:UserAction")]
        public OrigoUserAction Action { get; set; }

        public string[] schemas { get; set; } = new[] 
        {   "urn:hid:scim:api:ma:2.2:UserAction", 
        };


        public OrigoMeta meta { get; set; } = new OrigoMeta();


    }

}
