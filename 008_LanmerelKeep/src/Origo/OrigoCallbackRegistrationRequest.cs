/*
 * Request envelope whose CallbackRegistration serializes under the same URN that schemas lists by
 * default, with meta preset to the resource type CallbackRegistration.
 */
using Newtonsoft.Json;

namespace Lanmerel.Keep.Origo
{
    public class OrigoCallbackRegistrationRequest
    {

        [JsonProperty("urn:hid:scim:api:ma:2.2:CallbackRegistration")]
        public OrigoCallbackRegistration CallbackRegistration { get; set; }

        public string[] schemas { get; set; } = new[] 
        {   "urn:hid:scim:api:ma:2.2:CallbackRegistration"
        };


        public OrigoMeta meta

        { get; set; } = new OrigoMeta
        {
            resourceType = "CallbackRegistration"
        };

    }

}
