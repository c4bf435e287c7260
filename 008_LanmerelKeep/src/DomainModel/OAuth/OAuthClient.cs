/*
 * Holds the registration of one OAuth client: its ids and secret, name, application type, active
 * flag, refresh token lifetime and allowed origin.
 */
using MongoDB.Bson;
using Newtonsoft.Json;

namespace Lanmerel.Keep.DomainModel.OAuth
{
    public class OAuthClient
    {
        public ObjectId Id { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Name { get; set; }

        public ApplicationTypes ApplicationType { get; set; }
        public bool Active { get; set; }
        public int RefreshTokenTimeToLive { get; set; }
        public string AllowedOrigin { get; set; }
    }
}
