/*
 * Settings for a SAML service provider: its name, description, assertion consumer and logout URLs,
 * and its local certificates.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class SamlSpConfiguration : ConfigurationSetting
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string AssertionConsumerServiceUrl { get; set; }
        public string SingleLogoutServiceUrl { get; set; }
        public Certificate[] LocalCertificates { get; set; }
    }
}
