/*
 * Action settings and credential details sent as the UserAction extension; every field is a
 * string.
 */
using Newtonsoft.Json;

namespace Lanmerel.Keep.Origo
{
    public class OrigoUserAction
    {
        public string createInvitationCode { get; set; }
        public string sendInvitationEmail { get; set; }
        public string assignCredential { get; set; }
        public string partNumber { get; set; }
        public string credential { get; set; }
    }

}
