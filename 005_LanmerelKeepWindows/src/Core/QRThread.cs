using System;
using System.Threading;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Lanmerel.Keep.WebApi.Wrapper.OAuthModel;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Waits for a phone to sign in with the one-time code of a login QR code: asks the server every
    /// few seconds for the token issued to that code, until one comes or the dialog cancels.
    /// </summary>
    public class QRThread
    {
        private const int POLL_INTERVAL = 2000;

        public string Address { get; private set; }

        public TokenResponse TokenResponse { get; private set; }

        public CancellationTokenSource Token { get; } = new CancellationTokenSource();

        public bool IsConfigured { get; private set; }

        public void Configure(string code)
        {
            Address = GlobalContext.ServerAddress;
            IsConfigured = !string.IsNullOrWhiteSpace(Address) && !string.IsNullOrWhiteSpace(code);
        }

        public async Task StartPolling(string code)
        {
            while (!Token.IsCancellationRequested)
            {
                try
                {
                    TokenResponse = await Address.AppendPathSegments("api", "qrlogin", code).AllowHttpStatus("404").GetJsonAsync<TokenResponse>(Token.Token);
                    if (TokenResponse?.access_token != null)
                        return;
                    TokenResponse = null;
                }
                catch (FlurlHttpException)
                {
                }
                try
                {
                    await Task.Delay(POLL_INTERVAL, Token.Token);
                }
                catch (TaskCanceledException)
                {
                }
            }
        }
    }
}
