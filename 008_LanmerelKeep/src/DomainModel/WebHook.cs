/*
 * Alarm action holding a target URL, credentials, an authentication method and a flag for
 * including linked objects.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class WebHook : AlarmAction
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public AuthenticationMethods AuthenticationMethod { get; set; }

        public bool IncludeLinkedObjects { get; set; }
    }
}
