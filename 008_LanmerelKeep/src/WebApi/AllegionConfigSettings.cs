/*
 * Holds a settable endpoint URL together with a username and password.
 */
namespace Lanmerel.Keep.WebApi
{
    public class AllegionConfigSettings
    {
        public string AllegionEngageUrl { get; set; }

        public string Username { get; set; }
        public string Password { get; set; }
    }

}
