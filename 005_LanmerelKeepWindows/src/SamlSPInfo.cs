using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// Representation of the Service Provider (KEEP)
    /// </summary>
    public class SamlSpInfo : BaseInfo {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the assertion consumer service URL eg: "http://sp.example.com/demo1/index.php?acs"
        /// </summary>
        /// <value>
        /// The assertion consumer service URL.
        /// </value>
        public string AssertionConsumerServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets the single logout service URL eg: "http://sp.example.com/demo1/index.php?sls"
        /// </summary>
        /// <value>
        /// The SP single logout service URL.
        /// </value>
        public string SingleLogoutServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets the certificate.
        /// </summary>
        /// <value>
        /// The certificate.
        /// </value>
        public Certificate LocalCertificate { get; set; }
    }
}
