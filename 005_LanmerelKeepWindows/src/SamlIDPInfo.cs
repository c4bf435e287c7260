using Lanmerel.Keep.WebApi.Model;

using System.Collections.Generic;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// Representation of the Identity Provider that a user logs in with
    /// </summary>
    public class SamlIdpInfo : BaseInfo {
        /// <summary>
        /// Gets or sets the partner name.
        /// </summary>
        /// <value>
        /// The partner name.
        /// </value>
        public string PartnerName { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the sign authn request.
        /// </summary>
        /// <value>
        /// The sign authn request.
        /// </value>
        public bool SignAuthnRequest { get; set; }

        /// <summary>
        /// Gets or sets the single sign on service URL.
        /// </summary>
        /// <value>
        /// The single sign on service URL.
        /// </value>
        public string SingleSignOnServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets the single logout service URL.
        /// </summary>
        /// <value>
        /// The single logout service URL.
        /// </value>
        public string SingleLogoutServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets the Base64 encoded certificate.
        /// </summary>
        /// <value>
        /// The Base64 encoded certificate.
        /// </value>
        public string CertificateBase64Encoded { get; set; }

        /// <summary>
        /// Gets or sets the default user group ids.
        /// </summary>
        /// <value>
        /// The default user group ids.
        /// </value>
        public string[] DefaultUserGroupIds { get; set; }

        /// <summary>
        /// Gets or sets the group attribute names.
        /// </summary>
        /// <value>
        /// The group attribute names.
        /// </value>
        public string[] GroupAttributeNames { get; set; }

        /// <summary>
        /// Gets or sets the group mappings.
        /// </summary>
        /// <value>
        /// The group mappings.
        /// </value>
        public Dictionary<string, string[]> GroupMappings { get; set; }
    }
}
