/*
 * An OAuth token response extended with an API address string.
 */
using Lanmerel.Keep.WebApi.Wrapper;

namespace Lanmerel.Keep.Windows
{
    public class IdpToken : WebApi.Wrapper.OAuthModel.TokenResponse
    {
        public string ApiAddress { get; set; }
    }
}
