using System;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// For Instance Use only.
    /// </summary>
    public class OrigoCustomerConfiguration : ConfigurationSetting
    {
        /// <summary>
        /// The Origo Customer ID
        /// </summary>
        public string CustomerId { get; set; }

        /// <summary>
        /// The Client ID to be used when while on an Origo Authentication Token request
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// The Client Secret to be used when while on an Origo Authentication Token request
        /// </summary>
        public string ClientSecret { get; set; }

        /// <summary>
        /// The Credential Grand Type for an Origo Authentication Token to be created by. Usually "client_credentials".
        /// </summary>
        public string GrantType { get; set; }

        /// <summary>
        /// The Part Number of the Origo Credentials. Informs the shape and encoding of 
        /// </summary>
        public string DefaultPartNumber { get; set; }
    }
}
