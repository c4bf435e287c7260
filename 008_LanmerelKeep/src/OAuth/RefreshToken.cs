/*
 * The refresh token document kept in the RefreshTokens collection; its ObjectId Id is the key that
 * FindRefreshToken matches.
 */
using MongoDB.Bson;
using System;

namespace Lanmerel.Keep.OAuth
{
    public class RefreshToken
    {
        public ObjectId Id { get; set; }

        public string Subject { get; set; }

        public string ClientId { get; set; }

        public DateTime IssuedUtc { get; set; }

        public DateTime ExpiresUtc { get; set; }

        public string ProtectedTicket { get; set; }
    }
}
