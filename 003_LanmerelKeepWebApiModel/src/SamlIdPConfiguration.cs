using System;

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
    }
}
