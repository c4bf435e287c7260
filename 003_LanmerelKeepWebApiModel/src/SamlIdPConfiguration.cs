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
        public string[] GroupAttributeNames { get; set; }
        /// <summary>
        /// Sent with its $type (TypeNameHandling.Objects), which the server's KnownTypesBinder does not know, so the server keeps none.
        /// </summary>
        public Dictionary<string, string[]> GroupMappings { get; set; }
    }
}
