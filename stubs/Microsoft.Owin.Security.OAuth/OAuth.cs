// Stands in for Microsoft.Owin.Security.OAuth (Katana's OAuth 2.0 middleware, not served): the token endpoint
// (password and refresh_token grants) and the bearer-token check, both calling the providers the server plugs in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.DataHandler;
using Microsoft.Owin.Security.Infrastructure;
using Microsoft.Owin.Security.OAuth;
using Microsoft.Owin.Security.Provider;
using Newtonsoft.Json;

namespace Microsoft.Owin.Security.OAuth
{
    static class TokenFormats
    {
        // The server and the bearer check share one access-token format, as they share the host's key.
        public static readonly ISecureDataFormat<AuthenticationTicket> AccessToken = new TicketDataFormat("Microsoft.Owin.Security.OAuth:Access_Token");
        public static readonly ISecureDataFormat<AuthenticationTicket> RefreshToken = new TicketDataFormat("Microsoft.Owin.Security.OAuth:Refresh_Token");
    }

    public class OAuthAuthorizationServerOptions
    {
        public string AuthenticationType { get; set; } = "Bearer";
        public bool AllowInsecureHttp { get; set; }
        public PathString TokenEndpointPath { get; set; }
        public TimeSpan AccessTokenExpireTimeSpan { get; set; } = TimeSpan.FromMinutes(20);
        public IOAuthAuthorizationServerProvider Provider { get; set; }
        public IAuthenticationTokenProvider RefreshTokenProvider { get; set; }
        public ISecureDataFormat<AuthenticationTicket> AccessTokenFormat { get; set; } = TokenFormats.AccessToken;
        public ISecureDataFormat<AuthenticationTicket> RefreshTokenFormat { get; set; } = TokenFormats.RefreshToken;
    }

    public class OAuthBearerAuthenticationOptions
    {
        public string AuthenticationType { get; set; } = "Bearer";
        public IOAuthBearerAuthenticationProvider Provider { get; set; }
        public ISecureDataFormat<AuthenticationTicket> AccessTokenFormat { get; set; } = TokenFormats.AccessToken;
    }

    public interface IOAuthAuthorizationServerProvider
    {
        Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context);
        Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context);
        Task GrantRefreshToken(OAuthGrantRefreshTokenContext context);
        Task TokenEndpoint(OAuthTokenEndpointContext context);
    }

    public class OAuthAuthorizationServerProvider : IOAuthAuthorizationServerProvider
    {
        public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context) => Task.FromResult(0);

        public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context) => Task.FromResult(0);

        public virtual Task GrantRefreshToken(OAuthGrantRefreshTokenContext context)
        {
            context.Validated();
            return Task.FromResult(0);
        }

        public virtual Task TokenEndpoint(OAuthTokenEndpointContext context) => Task.FromResult(0);
    }

    public interface IOAuthBearerAuthenticationProvider
    {
        Task RequestToken(OAuthRequestTokenContext context);
        Task ValidateIdentity(OAuthValidateIdentityContext context);
    }

    public class OAuthBearerAuthenticationProvider : IOAuthBearerAuthenticationProvider
    {
        public virtual Task RequestToken(OAuthRequestTokenContext context) => Task.FromResult(0);

        public virtual Task ValidateIdentity(OAuthValidateIdentityContext context) => Task.FromResult(0);
    }

    public abstract class BaseValidatingContext<TOptions> : BaseContext
    {
        protected BaseValidatingContext(IOwinContext context, TOptions options) : base(context)
        {
            Options = options;
        }

        public TOptions Options { get; }
        public bool IsValidated { get; private set; }
        public bool HasError { get; private set; }
        public string Error { get; private set; }
        public string ErrorDescription { get; private set; }

        public virtual bool Validated()
        {
            IsValidated = true;
            HasError = false;
            return true;
        }

        public virtual void Rejected()
        {
            IsValidated = false;
            HasError = false;
        }

        public void SetError(string error) => SetError(error, null);

        public void SetError(string error, string errorDescription)
        {
            Error = error;
            ErrorDescription = errorDescription;
            IsValidated = false;
            HasError = true;
        }
    }

    public abstract class BaseValidatingTicketContext<TOptions> : BaseValidatingContext<TOptions>
    {
        protected BaseValidatingTicketContext(IOwinContext context, TOptions options, AuthenticationTicket ticket) : base(context, options)
        {
            Ticket = ticket;
        }

        public AuthenticationTicket Ticket { get; private set; }

        public bool Validated(AuthenticationTicket ticket)
        {
            Ticket = ticket;
            return Validated();
        }

        public bool Validated(ClaimsIdentity identity) => Validated(new AuthenticationTicket(identity, Ticket?.Properties ?? new AuthenticationProperties()));
    }

    public class OAuthValidateClientAuthenticationContext : BaseValidatingContext<OAuthAuthorizationServerOptions>
    {
        public OAuthValidateClientAuthenticationContext(IOwinContext context, OAuthAuthorizationServerOptions options, IReadableStringCollection parameters)
            : base(context, options)
        {
            Parameters = parameters;
        }

        public IReadableStringCollection Parameters { get; }
        public string ClientId { get; private set; }

        public bool Validated(string clientId)
        {
            ClientId = clientId;
            return Validated();
        }

        // Reads "Authorization: Basic base64(client_id:client_secret)"; sets ClientId when found.
        public bool TryGetBasicCredentials(out string clientId, out string clientSecret)
        {
            clientId = clientSecret = null;
            var authorization = Request.Headers.Get("Authorization");
            if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            try
            {
                var text = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
                var colon = text.IndexOf(':');
                if (colon <= 0)
                    return false;
                clientId = Uri.UnescapeDataString(text.Substring(0, colon));
                clientSecret = Uri.UnescapeDataString(text.Substring(colon + 1));
                ClientId = clientId;
                return true;
            }
            catch (FormatException)
            {
                clientId = clientSecret = null;
                return false;
            }
        }

        // Reads client_id and client_secret from the posted form; sets ClientId when found.
        public bool TryGetFormCredentials(out string clientId, out string clientSecret)
        {
            clientId = Parameters.Get("client_id");
            clientSecret = null;
            if (string.IsNullOrEmpty(clientId))
            {
                clientId = null;
                return false;
            }
            clientSecret = Parameters.Get("client_secret");
            ClientId = clientId;
            return true;
        }
    }

    public class OAuthGrantResourceOwnerCredentialsContext : BaseValidatingTicketContext<OAuthAuthorizationServerOptions>
    {
        public OAuthGrantResourceOwnerCredentialsContext(IOwinContext context, OAuthAuthorizationServerOptions options,
            string clientId, string userName, string password, IList<string> scope)
            : base(context, options, null)
        {
            ClientId = clientId;
            UserName = userName;
            Password = password;
            Scope = scope;
        }

        public string ClientId { get; }
        public string UserName { get; }
        public string Password { get; }
        public IList<string> Scope { get; }
    }

    public class OAuthGrantRefreshTokenContext : BaseValidatingTicketContext<OAuthAuthorizationServerOptions>
    {
        public OAuthGrantRefreshTokenContext(IOwinContext context, OAuthAuthorizationServerOptions options, AuthenticationTicket ticket, string clientId)
            : base(context, options, ticket)
        {
            ClientId = clientId;
        }

        public string ClientId { get; }
    }

    public class OAuthTokenEndpointContext : BaseContext
    {
        public OAuthTokenEndpointContext(IOwinContext context, OAuthAuthorizationServerOptions options, AuthenticationTicket ticket) : base(context)
        {
            Options = options;
            Identity = ticket.Identity;
            Properties = ticket.Properties;
        }

        public OAuthAuthorizationServerOptions Options { get; }
        public ClaimsIdentity Identity { get; }
        public AuthenticationProperties Properties { get; }
        public IDictionary<string, object> AdditionalResponseParameters { get; } = new Dictionary<string, object>(StringComparer.Ordinal);
    }

    public class OAuthRequestTokenContext : BaseContext
    {
        public OAuthRequestTokenContext(IOwinContext context, string token) : base(context)
        {
            Token = token;
        }

        public string Token { get; set; }
    }

    public class OAuthValidateIdentityContext : BaseValidatingTicketContext<OAuthBearerAuthenticationOptions>
    {
        public OAuthValidateIdentityContext(IOwinContext context, OAuthBearerAuthenticationOptions options, AuthenticationTicket ticket)
            : base(context, options, ticket) { }
    }

    // Answers POST {TokenEndpointPath}; every other request goes on.
    public class OAuthAuthorizationServerMiddleware : OwinMiddleware
    {
        readonly OAuthAuthorizationServerOptions _options;

        public OAuthAuthorizationServerMiddleware(OwinMiddleware next, OAuthAuthorizationServerOptions options) : base(next)
        {
            _options = options;
            _options.Provider = _options.Provider ?? new OAuthAuthorizationServerProvider();
        }

        public override async Task Invoke(IOwinContext context)
        {
            if (!_options.TokenEndpointPath.HasValue || context.Request.Path != _options.TokenEndpointPath ||
                (!_options.AllowInsecureHttp && !context.Request.IsSecure))
            {
                await Next.Invoke(context);
                return;
            }
            if (!string.Equals(context.Request.Method, "POST", StringComparison.OrdinalIgnoreCase))
            {
                await WriteError(context, "invalid_request", null);
                return;
            }

            var form = await context.Request.ReadFormAsync();
            var provider = _options.Provider;

            var client = new OAuthValidateClientAuthenticationContext(context, _options, form);
            await provider.ValidateClientAuthentication(client);
            if (!client.IsValidated)
            {
                await WriteError(context, client.Error ?? "invalid_client", client.ErrorDescription);
                return;
            }

            AuthenticationTicket ticket;
            var grantType = form.Get("grant_type");
            if (grantType == "password")
            {
                var scope = (form.Get("scope") ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var grant = new OAuthGrantResourceOwnerCredentialsContext(context, _options, client.ClientId, form.Get("username"), form.Get("password"), scope);
                await provider.GrantResourceOwnerCredentials(grant);
                if (!grant.IsValidated || grant.Ticket == null)
                {
                    await WriteError(context, grant.Error ?? "invalid_grant", grant.ErrorDescription);
                    return;
                }
                ticket = grant.Ticket;
            }
            else if (grantType == "refresh_token")
            {
                var receive = new AuthenticationTokenReceiveContext(context, _options.RefreshTokenFormat, form.Get("refresh_token"));
                if (_options.RefreshTokenProvider != null)
                    await _options.RefreshTokenProvider.ReceiveAsync(receive);
                else
                    receive.DeserializeTicket(receive.Token);
                var refreshTicket = receive.Ticket;
                if (refreshTicket == null || refreshTicket.Properties.ExpiresUtc < DateTimeOffset.UtcNow)
                {
                    await WriteError(context, "invalid_grant", null);
                    return;
                }
                var grant = new OAuthGrantRefreshTokenContext(context, _options, refreshTicket, client.ClientId);
                await provider.GrantRefreshToken(grant);
                if (!grant.IsValidated || grant.Ticket == null)
                {
                    await WriteError(context, grant.Error ?? "invalid_grant", grant.ErrorDescription);
                    return;
                }
                ticket = grant.Ticket;
            }
            else
            {
                await WriteError(context, "unsupported_grant_type", null);
                return;
            }

            var issued = DateTimeOffset.UtcNow;
            ticket = new AuthenticationTicket(ticket.Identity, new AuthenticationProperties(new Dictionary<string, string>(ticket.Properties.Dictionary)))
            {
                Properties = { IssuedUtc = issued, ExpiresUtc = issued.Add(_options.AccessTokenExpireTimeSpan) }
            };

            var endpoint = new OAuthTokenEndpointContext(context, _options, ticket);
            await provider.TokenEndpoint(endpoint);

            var accessToken = _options.AccessTokenFormat.Protect(ticket);

            string refreshToken = null;
            if (_options.RefreshTokenProvider != null)
            {
                var refreshTicket = new AuthenticationTicket(ticket.Identity, new AuthenticationProperties(new Dictionary<string, string>(ticket.Properties.Dictionary)));
                var create = new AuthenticationTokenCreateContext(context, _options.RefreshTokenFormat, refreshTicket);
                await _options.RefreshTokenProvider.CreateAsync(create);
                refreshToken = create.Token;
            }

            var text = new StringWriter();
            using (var writer = new JsonTextWriter(text))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("access_token");
                writer.WriteValue(accessToken);
                writer.WritePropertyName("token_type");
                writer.WriteValue("bearer");
                writer.WritePropertyName("expires_in");
                writer.WriteValue((long)_options.AccessTokenExpireTimeSpan.TotalSeconds);
                if (!string.IsNullOrEmpty(refreshToken))
                {
                    writer.WritePropertyName("refresh_token");
                    writer.WriteValue(refreshToken);
                }
                foreach (var parameter in endpoint.AdditionalResponseParameters)
                {
                    writer.WritePropertyName(parameter.Key);
                    writer.WriteValue(parameter.Value);
                }
                writer.WriteEndObject();
            }
            await WriteJson(context, 200, text.ToString());
        }

        static Task WriteError(IOwinContext context, string error, string description)
        {
            var body = new Dictionary<string, string> { ["error"] = error };
            if (description != null)
                body["error_description"] = description;
            return WriteJson(context, 400, JsonConvert.SerializeObject(body));
        }

        static Task WriteJson(IOwinContext context, int status, string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = "application/json;charset=UTF-8";
            response.Headers.Set("Cache-Control", "no-cache");
            response.Headers.Set("Pragma", "no-cache");
            response.Headers.Set("Expires", "-1");
            response.Headers.Set("Content-Length", bytes.Length.ToString());
            return response.WriteAsync(bytes);
        }
    }

    // Reads the bearer token (Authorization header, or wherever the provider's RequestToken finds it) and,
    // when it unprotects, is unexpired and is validated, makes its identity the request's user.
    public class OAuthBearerAuthenticationMiddleware : OwinMiddleware
    {
        readonly OAuthBearerAuthenticationOptions _options;

        public OAuthBearerAuthenticationMiddleware(OwinMiddleware next, OAuthBearerAuthenticationOptions options) : base(next)
        {
            _options = options;
            _options.Provider = _options.Provider ?? new OAuthBearerAuthenticationProvider();
        }

        public override async Task Invoke(IOwinContext context)
        {
            string token = null;
            var authorization = context.Request.Headers.Get("Authorization");
            if (authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                token = authorization.Substring(7).Trim();

            var request = new OAuthRequestTokenContext(context, token);
            await _options.Provider.RequestToken(request);

            var ticket = string.IsNullOrEmpty(request.Token) ? null : _options.AccessTokenFormat.Unprotect(request.Token);
            if (ticket != null && !(ticket.Properties.ExpiresUtc < DateTimeOffset.UtcNow))
            {
                var validate = new OAuthValidateIdentityContext(context, _options, ticket);
                if (ticket.Identity != null && ticket.Identity.IsAuthenticated)
                    validate.Validated();
                await _options.Provider.ValidateIdentity(validate);
                if (validate.IsValidated && validate.Ticket?.Identity != null)
                    context.Request.User = new ClaimsPrincipal(validate.Ticket.Identity);
            }
            await Next.Invoke(context);
        }
    }
}

namespace Owin
{
    public static class OAuthAuthorizationServerExtensions
    {
        public static IAppBuilder UseOAuthAuthorizationServer(this IAppBuilder app, OAuthAuthorizationServerOptions options) =>
            app.Use(typeof(OAuthAuthorizationServerMiddleware), options);
    }

    public static class OAuthBearerAuthenticationExtensions
    {
        public static IAppBuilder UseOAuthBearerAuthentication(this IAppBuilder app, OAuthBearerAuthenticationOptions options) =>
            app.Use(typeof(OAuthBearerAuthenticationMiddleware), options);
    }
}
