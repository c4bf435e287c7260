using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class SamlSpConfiguration
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string AssertionConsumerServiceUrl { get; set; }
        public string SingleLogoutServiceUrl { get; set; }
        public Certificate[] LocalCertificates { get; set; }
    }

    public class Certificate
    {
        public string CertificateBase64Encoded { get; set; }
        public string PublicKey { get; set; }
        public string Password { get; set; }
    }
}
