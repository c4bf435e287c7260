/*
 * Settings for one SAML identity provider partner. They cover its sign-on and logout URLs, its
 * Base64 certificates and whether authentication requests are signed. They also hold default group
 * ids, group attribute names, and a map from string keys to string arrays.
 */
using System.Collections.Generic;

namespace Lanmerel.Keep.DomainModel
{
    public class SamlIdPConfiguration : ConfigurationSetting
    {
        public string PartnerName { get; set; }
        public string Description { get; set; }
        public bool SignAuthnRequest { get; set; }
        public string SingleSignOnServiceUrl { get; set; }
        public string SingleLogoutServiceUrl { get; set; }
        public string[] CertificatesBase64Encoded { get; set; }
        public string[] DefaultUserGroupIds { get; set; }
        public string[] GroupAttributeNames { get; set; }
        public Dictionary<string, string[]> GroupMappings { get; set; }
    }
}
