/*
 * Shape of an OAuth token response. The property names follow the JSON field names, and
 * JsonProperty maps the fields whose names are not valid C# identifiers.
 */
using System;
using Newtonsoft.Json;

namespace Lanmerel.Keep.WebApi.Wrapper.OAuthModel
{
    public class TokenResponse
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string token_type { get; set; }
        public string refresh_token { get; set; }
        [JsonProperty("as:client_id")]
        public string client_id { get; set; }
        public string userName { get; set; }
        [JsonProperty(".issued")]
        public DateTime IssuedUtc { get; set; }
        [JsonProperty(".expires")]
        public DateTime ExpiresUtc { get; set; }
    }
}
