/*
 * New-user request that combines an external id, a name and an email list with a UserAction
 * extension serialized under its URN. By default, schemas lists that URN plus the SCIM core User
 * schema, and meta starts empty.
 */
using Newtonsoft.Json;
using System;

namespace Lanmerel.Keep.Origo
{
    public class OrigoNewUserRequest 
    {
        public string externalId { get; set; }

        public OrigoRequestName name { get; set; }

        public OrigoEmail[] emails { get; set; }

        [JsonProperty("urn:hid:scim:api:ma:2.2:UserAction")]
        public OrigoUserAction Action { get; set; }

        public string[] schemas { get; set; } = new[] 
        {   "urn:hid:scim:api:ma:2.2:UserAction", 
            "urn:ietf:params:scim:schemas:core:2.0:User"
        };

        public OrigoMeta meta { get; set; } = new OrigoMeta();


}

}
