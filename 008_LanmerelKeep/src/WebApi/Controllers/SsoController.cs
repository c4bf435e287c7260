/*
 * Exchanges an externally issued OpenID Connect access token for this service's own bearer and
 * refresh tokens. PostAsync resolves the instance from the route and builds the provider's
 * metadata address from the configured SSO host. It passes the token to ValidateToken, which
 * checks signature, issuer and lifetime against the provider's published keys. The validated
 * token's sub claim is matched to a username scoped to that instance.
 * GenerateLocalAccessTokenResponse then issues a local ticket, whose access token is stored in a
 * refresh token entry before the refresh id is appended and the response returned. Failures map to
 * 403, 400 or 500 with an Error and Message body.
 */
using MongoDB.Bson;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.OAuth;
using AutoMapper;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin.Security;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using MongoDB.Driver.Linq;
using System.Net.Http;
using JsonConfig;

namespace Lanmerel.Keep.WebApi.Controllers
{
    public class SsoController : ApiController
    {
        [Route("sso/{instancefqdn}")]
        [HttpPost]
        public async Task<IHttpActionResult> PostAsync([FromUri]string instancefqdn,
            [FromBody]string access_token)
        {
            try
            {
                var instance = await Repository.GetInstanceByFqdn(instancefqdn);
                // When Config.Global.SsoHost is unset, a built-in default host is used; appending
                // the server path gives {host}/oauth2/default, which is also the issuer the token
                // must carry.
                var oktaHost = (string)Config.Global.SsoHost ?? "https://sso-provider.example";
                var baseUri = $"{oktaHost}/oauth2/default";
                // A new configuration manager is built on each request, so its cached metadata
                // does not carry over between requests; HTTPS is required only when the host
                // itself starts with "https:".
                var configurationManager = new ConfigurationManager<OpenIdConnectConfiguration>($"{baseUri}/.well-known/oauth-authorization-server",
                    new OpenIdConnectConfigurationRetriever(),
                    new HttpDocumentRetriever { RequireHttps = oktaHost.StartsWith("https:") });

                // ValidateToken
                var token = await ValidateToken(access_token, baseUri, configurationManager);

                // Null means the handler rejected the token's signature, issuer or lifetime; an
                // empty token instead throws ArgumentNullException and ends in the 500 handler.
                if (token == null)
                {
                    return this.StatusCodeWithContent(HttpStatusCode.Forbidden, new
                    {
                        Error = "FailedToValidateSSOToken",
                        Message = "Failed to validate OpenIdConnect token"
                    });
                }

                // The external token's sub claim is compared with the local Username, not with the
                // user Id.
                var sub = token.Claims.FirstOrDefault(x => x.Type == "sub")?.Value;

                // Find user with username @sub in this instance
                var user = await Repository.QueryFor<User>().Where(x => x.ObjectLinks.Any(l => l.Relation == "InstanceScope" && l.LinkedObjectId == instance.Id) && x.Username == sub).FirstOrDefaultAsync();

                // A match needs both an InstanceScope link to this instance's Id and an equal
                // Username, so a user from another instance is reported as not found.
                if (user == null)
                {
                    return this.StatusCodeWithContent(HttpStatusCode.Forbidden, new
                    {
                        Error = "UserNotFound",
                        Message = $"Username {sub} not found in instance {instance.FullyQualifiedDomainName}"
                    });
                }

                // Generate local tokens
                var localTokenResponse = GenerateLocalAccessTokenResponse(user.Username, user.Id.ToString(), instance.Id.ToString(), instance.FullyQualifiedDomainName);

                // Store refresh token in db
                var refreshTokenEntity = new RefreshToken
                {
                    Id = OAuthProviders.SimpleRefreshTokenProvider.NewRefreshTokenId(),
                    ClientId = "consoleApp",
                    Subject = localTokenResponse["userName"].Value<string>(),
                    IssuedUtc = DateTime.UtcNow,
                    ExpiresUtc = DateTime.UtcNow.AddMinutes(1440)
                };
                // ProtectedTicket holds the same protected access token string that the client
                // receives as access_token.
                refreshTokenEntity.ProtectedTicket = localTokenResponse["access_token"].Value<string>();
                await OAuthRepository.AddRefreshToken(refreshTokenEntity);

                // Only the generated refresh id goes to the client; its 1440-minute lifetime
                // equals the one-day access token lifetime.
                localTokenResponse.Add("refresh_token", refreshTokenEntity.Id.ToString());
                return Ok(localTokenResponse);
            }
            catch (KeepException ex)
            {
                // KeepException becomes 400 with its error code; any other exception, including
                // ArgumentNullException from an empty token, becomes 500 named by its type.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    Error = ex.Error.ToString(),
                    Message = ex.Message
                });
            }
            catch (Exception ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new
                {
                    Error = ex.GetType().Name,
                    Message = ex.Message
                });
            }
        }

        /// <summary>
        /// Returns the parsed JWT when validation passes, and null only when the handler raises
        /// SecurityTokenValidationException or a subtype of it; any other exception propagates to
        /// PostAsync. Signing keys come from the discovery document, so accepted keys follow the
        /// provider's published metadata.
        /// </summary>
        private static async Task<JwtSecurityToken> ValidateToken(string token,
                string issuer,
                IConfigurationManager<OpenIdConnectConfiguration> configurationManager,
                CancellationToken ct = default(CancellationToken))
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException(nameof(token));
            }

            if (string.IsNullOrEmpty(issuer))
            {
                throw new ArgumentNullException(nameof(issuer));
            }

            var discoveryDocument = await configurationManager.GetConfigurationAsync(ct);
            var signingKeys = discoveryDocument.SigningKeys;

            // The audience is not checked, so any audience is accepted; ClockSkew lets a token
            // that expired up to five minutes ago still pass.
            var validationParameters = new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidIssuer = issuer,
                ValidateIssuerSigningKey = true,
                IssuerSigningKeys = signingKeys,
                ValidateLifetime = true,
                ValidateAudience = false,
                ClockSkew = TimeSpan.FromMinutes(5)
            };

            try
            {
                var tokenHandler = new JwtSecurityTokenHandler();
                tokenHandler.ValidateToken(token, validationParameters, out var parsedToken);
                // The handler yields a general SecurityToken; the cast gives null if it is not a
                // JwtSecurityToken.
                return parsedToken as JwtSecurityToken;
            }
            catch (SecurityTokenValidationException ex)
            {
                Log.Error("Failed to validate token {message}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a one-day ticket carrying the username, the user Id as sub and the instance Id,
        /// and protects it with the access token format from Startup.OAuthOptions. Returns the
        /// result as a JSON token response.
        /// </summary>
        private JObject GenerateLocalAccessTokenResponse(string userName, string userKey, string instanceKey, string instanceFQDN)
        {
            var tokenExpiration = TimeSpan.FromDays(1);

            var identity = new ClaimsIdentity("Bearer");
            identity.AddClaim(new Claim(ClaimTypes.Name, userName));
            identity.AddClaim(new Claim("sub", userKey));
            identity.AddClaim(new Claim("instance", instanceKey));

            // as:client_id, userName and instance are kept as ticket properties in addition to the
            // claims.
            var props = new AuthenticationProperties(new Dictionary<string, string>
            {
                { "as:client_id", "consoleApp" },
                { "userName", userName },
                { "instance", instanceKey }
            })
            {
                IssuedUtc = DateTime.UtcNow,
                ExpiresUtc = DateTime.UtcNow.Add(tokenExpiration),
            };

            var ticket = new AuthenticationTicket(identity, props);
            var accessToken = Startup.OAuthOptions.AccessTokenFormat.Protect(ticket);

            // Generate the response.
            return new JObject(
                new JProperty("userName", $@"{instanceFQDN}\{userName}"), 
                new JProperty("access_token", accessToken),
                new JProperty("client_id", "consoleApp"),
                new JProperty("token_type", "bearer"),
                new JProperty("expires_in", tokenExpiration.TotalSeconds.ToString()),
                new JProperty(".issued", ticket.Properties.IssuedUtc.ToString()),
                new JProperty(".expires", ticket.Properties.ExpiresUtc.ToString())
            );
        }
    }
}
