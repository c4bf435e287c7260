using System.Threading.Tasks;
using Microsoft.Owin.Security.OAuth;

namespace Lanmerel.Keep.WebApi.OAuthProviders
{
    /// <summary>
    /// SignalR clients (EventSubscriber) send their access token as the query string value
    /// "bearerToken"; it is taken when the request has no Authorization header.
    /// </summary>
    public class ApplicationOAuthBearerAuthenticationProvider : OAuthBearerAuthenticationProvider
    {
        public override Task RequestToken(OAuthRequestTokenContext context)
        {
            var value = context.Request.Query.Get("bearerToken");
            if (string.IsNullOrEmpty(context.Token) && !string.IsNullOrEmpty(value))
            {
                context.Token = value;
            }
            return Task.FromResult<object>(null);
        }
    }
}
