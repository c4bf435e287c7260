/*
 * Issues and redeems OAuth refresh tokens for the OWIN authorization server. CreateAsync stores a
 * RefreshToken record holding the serialized ticket under a random id, and hands that id to the
 * client as the token. ReceiveAsync later looks the id up and restores the ticket from the stored
 * record. Only the asynchronous paths are supported; the synchronous ones throw.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using MongoDB.Bson;
using Microsoft.Owin.Security.Infrastructure;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.OAuth;
using Serilog;


namespace Lanmerel.Keep.WebApi.OAuthProviders
{
    public class SimpleRefreshTokenProvider : IAuthenticationTokenProvider
    {
        /// <summary>
        /// A refresh token id of 12 random bytes, which a client can't guess from another id.
        /// </summary>
        internal static ObjectId NewRefreshTokenId()
        {
            var refreshTokenBytes = new byte[12];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(refreshTokenBytes);
            }
            return new ObjectId(refreshTokenBytes);
        }

        public async Task CreateAsync(AuthenticationTokenCreateContext context)
        {
            // The indexer throws if the ticket has no client id entry. An empty value means no
            // refresh token is issued, because the method returns before SetToken.
            var clientid = context.Ticket.Properties.Dictionary["as:client_id"];

            if (string.IsNullOrEmpty(clientid))
            {
                return;
            }

            var refreshTokenId = NewRefreshTokenId();
            // The lifetime is read as minutes: "30" gives an expiry 30 minutes after issue, while
            // a missing value converts to 0 and the token expires at issue.
            var refreshTokenLifeTime = context.OwinContext.Get<string>("as:clientRefreshTokenLifeTime");

            var token = new RefreshToken() {
                Id = refreshTokenId,
                ClientId = clientid,
                Subject = context.Ticket.Identity.Name,
                IssuedUtc = DateTime.UtcNow,
                ExpiresUtc = DateTime.UtcNow.AddMinutes(Convert.ToDouble(refreshTokenLifeTime))
            };

            // The ticket's times are set before serializing it, so the stored ticket carries the
            // same validity window as the token record.
            context.Ticket.Properties.IssuedUtc = token.IssuedUtc;
            context.Ticket.Properties.ExpiresUtc = token.ExpiresUtc;

            token.ProtectedTicket = context.SerializeTicket();

            await OAuthRepository.AddRefreshToken(token);

            context.SetToken(refreshTokenId.ToString());
        }

        public async Task ReceiveAsync(AuthenticationTokenReceiveContext context)
        {
          
            var allowedOrigin = context.OwinContext.Get<string>("as:clientAllowedOrigin");
            // The allowed-origin header is added before the lookup, so it is sent whether or not
            // the token is found.
            context.OwinContext.Response.Headers.Add("Access-Control-Allow-Origin", new[] { allowedOrigin });

            // The ticket is restored only when the id matches a stored token; an unknown id leaves
            // the context without a ticket.
            var refreshToken = await OAuthRepository.FindRefreshToken(context.Token);
            if (refreshToken != null)
            {
                context.DeserializeTicket(refreshToken.ProtectedTicket);
            }
            
        }

        public void Create(AuthenticationTokenCreateContext context)
        {
            throw new NotSupportedException();
        }

        public void Receive(AuthenticationTokenReceiveContext context)
        {
            throw new NotSupportedException();
        }
    }
}
