/*
 * Body holding the callback URL, nested inside OrigoCallbackRegistrationRequest.
 */
using Newtonsoft.Json;

namespace Lanmerel.Keep.Origo
{
    public class OrigoCallbackRegistration
    {
        public string callbackUrl { get; set; }

    }

}
