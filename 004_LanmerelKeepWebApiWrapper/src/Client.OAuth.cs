using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Lanmerel.Keep.WebApi.Wrapper.OAuthModel;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public partial class Client
    {
        /// <summary>
        /// The OAuth client the server knows without a stored record (OAuthRepository); the token
        /// endpoint refuses a request that names no client.
        /// </summary>
        const string OAUTH_CLIENT_ID = "consoleApp";
        const string OAUTH_CLIENT_SECRET = "consoleSecret";

        /// <summary>
        /// The current token. Setting it puts its access token on FlurlClient as the bearer token,
        /// so every later call made through FlurlClient carries it.
        /// </summary>
        public TokenResponse TokenResponse
        {
            get { return tokenResponse; }
            set
            {
                tokenResponse = value;
                if (value != null)
                    FlurlClient.WithOAuthBearerToken(value.access_token);
                else
                    FlurlClient.Headers.Remove("Authorization");
            }
        }

        /// <summary>
        /// Signs in with the password grant at the server's /token endpoint. Item1 tells whether a
        /// token was issued; when it was not, Item2 and Item3 carry the server's error and
        /// error_description (for example "one_time_password_required"). Other HTTP failures throw
        /// FailedOutcomeException.
        /// </summary>
        public async Task<Tuple<bool, string, string>> LoginAsync(string instance, string username, string password,
            string newPassword = null, string oneTimePassword = null, bool sendOneTimePassword = false)
        {
            var form = new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "instance", instance ?? string.Empty },
                { "username", username ?? string.Empty },
                { "password", password ?? string.Empty },
                { "client_id", OAUTH_CLIENT_ID },
                { "client_secret", OAUTH_CLIENT_SECRET }
            };
            if (newPassword != null)
                form.Add("newpassword", newPassword);
            if (oneTimePassword != null)
                form.Add("onetimepassword", oneTimePassword);
            if (sendOneTimePassword)
                form.Add("sendonetimepassword", true.ToString());

            return await RequestTokenAsync(form, nameof(LoginAsync));
        }

        /// <summary>
        /// Trades the access token of the instance's identity provider for a token of this server
        /// (POST sso/{instance}); the result reads as that of LoginAsync.
        /// </summary>
        public async Task<Tuple<bool, string, string>> LoginIdpAsync(string instance, string idpAccessToken)
        {
            try
            {
                var response = await BaseAddress
                    .AppendPathSegments("sso", instance)
                    .WithClient(FlurlClient)
                    .PostJsonAsync(idpAccessToken)
                    .ReceiveString();
                TokenResponse = ReadToken(response);
                return new Tuple<bool, string, string>(true, null, null);
            }
            catch (FlurlHttpException ex) when (ex.Call?.HttpStatus == HttpStatusCode.BadRequest || ex.Call?.HttpStatus == HttpStatusCode.Forbidden)
            {
                var error = JsonConvert.DeserializeAnonymousType(await ex.GetResponseStringAsync(), new { Error = string.Empty, Message = string.Empty });
                return new Tuple<bool, string, string>(false, error?.Error, error?.Message);
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, nameof(LoginIdpAsync));
            }
        }

        /// <summary>
        /// Renews the token with its refresh token. A refused renewal throws FailedOutcomeException
        /// (BadRequest when the refresh token is unknown or expired).
        /// </summary>
        public async Task RefreshAsync()
        {
            var form = new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", TokenResponse?.refresh_token ?? string.Empty },
                { "client_id", OAUTH_CLIENT_ID },
                { "client_secret", OAUTH_CLIENT_SECRET }
            };
            try
            {
                TokenResponse = ReadToken(await PostTokenFormAsync(form));
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, nameof(RefreshAsync));
            }
        }

        async Task<Tuple<bool, string, string>> RequestTokenAsync(Dictionary<string, string> form, string inFunction)
        {
            try
            {
                TokenResponse = ReadToken(await PostTokenFormAsync(form));
                return new Tuple<bool, string, string>(true, null, null);
            }
            catch (FlurlHttpException ex) when (ex.Call?.HttpStatus == HttpStatusCode.BadRequest)
            {
                // The token endpoint answers every refusal with 400 and {error, error_description}.
                var error = JsonConvert.DeserializeAnonymousType(await ex.GetResponseStringAsync(), new { error = string.Empty, error_description = string.Empty });
                return new Tuple<bool, string, string>(false, error?.error, error?.error_description);
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, inFunction);
            }
        }

        async Task<string> PostTokenFormAsync(Dictionary<string, string> form)
        {
            return await BaseAddress
                .AppendPathSegment("token")
                .WithClient(FlurlClient)
                .PostUrlEncodedAsync(form)
                .ReceiveString();
        }

        static TokenResponse ReadToken(string json)
        {
            // .issued and .expires come as dates in GMT; they are kept as UTC, as their names say.
            return JsonConvert.DeserializeObject<TokenResponse>(json, new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc });
        }
    }
}
