using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// Pairs the identity provider and service provider settings for one SAML credential.
    /// </summary>
    public class SamlCredentialInfo : BaseInfo {

        /// <summary>
        /// The IDP
        /// </summary>
        public SamlIdPConfiguration IdPConfiguration { get; set; }

        /// <summary>
        /// The Service Provider
        /// </summary>
        public SamlSpConfiguration SpConfiguration { get; set; }
    }
}
