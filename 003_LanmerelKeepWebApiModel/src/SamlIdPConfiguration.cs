using System;
using System.Collections.Generic;

namespace Lanmerel.Keep.WebApi.Model
{
    public class SamlIdPConfiguration
    {
        public string PartnerName { get; set; }
        public string Description { get; set; }
        public bool SignAuthnRequest { get; set; }
        public string SingleSignOnServiceUrl { get; set; }
        public string SingleLogoutServiceUrl { get; set; }
        public string[] CertificatesBase64Encoded { get; set; }
        public string[] DefaultUserGroupIds { get; set; }
        /// <summary>
        /// Set by the client's SAML screen; the server's SamlIdPConfiguration has neither, so they are not stored.
        /// </summary>
        public string[] GroupAttributeNames { get; set; }
        public Dictionary<string, string[]> GroupMappings { get; set; }
    }
}
