/*
 * Reads and writes OAuth clients and refresh tokens in MongoDB. Each call builds a new MongoClient
 * from LocalConfig's connection string and database name, then opens the Clients or RefreshTokens
 * collection, so no connection is kept between calls. GetClientAsync uses its built-in console
 * client only when the stored lookup finds nothing. FindRefreshToken reads back, by ObjectId, the
 * tokens that AddRefreshToken inserted.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using MongoDB.Bson;
using Lanmerel.Keep.DomainModel.OAuth;
using Lanmerel.Keep.DomainModel;
using static Lanmerel.Keep.DomainModel.OAuth.OAuthClient;

namespace Lanmerel.Keep.OAuth
{
    public static class OAuthRepository
    {
        public static async Task<OAuthClient> GetClientAsync(string clientId)
        {
            var dbClient = new MongoClient(LocalConfig.ConnectionString);
            var database = dbClient.GetDatabase(LocalConfig.DatabaseName);
            var collection = database.GetCollection<OAuthClient>("Clients");
            // The id comparison is exact; SingleOrDefaultAsync returns null when nothing matches
            // and throws if two stored clients share the id.
            var client = await collection.AsQueryable().SingleOrDefaultAsync(x => x.ClientId == clientId);
            if (client != null)
            {
                return client;
            }
            else if (!string.Equals(clientId, "consoleApp", StringComparison.Ordinal))
            {
                // Any unknown id other than exactly "consoleApp" (ordinal, so case-sensitive)
                // yields null.
                return null;
            }
            else
            {
                // The fallback is built in memory on each call and never saved, so a stored
                // "consoleApp" document takes precedence.
                client = new OAuthClient
                {
                    ClientId = "consoleApp",
                    ClientSecret = "consoleSecret",
                    Name = "The Console Application",
                    ApplicationType = ApplicationTypes.NativeConfidential,
                    Active = true,
                    RefreshTokenTimeToLive = 1440,
                    AllowedOrigin = "*"
                };

                return client;
            }
        }

        public static async Task AddRefreshToken(RefreshToken refreshToken)
        {
            var dbClient = new MongoClient(LocalConfig.ConnectionString);
            var database = dbClient.GetDatabase(LocalConfig.DatabaseName);
            var collection = database.GetCollection<RefreshToken>("RefreshTokens");

            await collection.InsertOneAsync(refreshToken);

        }

        public static async Task<RefreshToken> FindRefreshToken(string tokenId)
        {
            // A tokenId that is not a valid ObjectId string returns null before any database
            // connection is made.
            if (!ObjectId.TryParse(tokenId, out ObjectId id)) { return null; }

            var dbClient = new MongoClient(LocalConfig.ConnectionString);
            var database = dbClient.GetDatabase(LocalConfig.DatabaseName);
            var collection = database.GetCollection<RefreshToken>("RefreshTokens");

            return await collection.AsQueryable().SingleOrDefaultAsync(x => x.Id == id);
        }
    }
}
