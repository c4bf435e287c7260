using System;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Origo
{
    /// <summary>
    /// Customer record as exchanged with the licensing service; only the Licenses property has an
    /// explicit JSON name, the rest bind by their own names.
    /// </summary>
    public class Customer
    {
        /// <summary>
        /// Customer Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Customer Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Mobile Keysets
        /// </summary>
        public string MobileKeysets { get; set; }

        /// <summary>
        /// Mode of subscription selected - Org3 or Org5
        /// </summary>
        public string SubscriptionMode { get; set; }

        /// <summary>
        /// Count of All users present in a customer config
        /// </summary>
        public int ActiveUsers { get; set; }

        /// <summary>
        /// Count of users yet to accept their invitation present in a customer config
        /// </summary>
        public int pendingInvitations { get; set; }

        /// <summary>
        /// Total users allotted in Origo for a respective customer - this value can be obtained from LicenseInfo of a customer
        /// </summary>
        public int TotalUsers { get; set; }

        /// <summary>
        /// This exact name binds the license array in JSON, so it must not change; renaming the
        /// property is harmless.
        /// </summary>
        [JsonProperty("urn:hid:scim:api:ma:2.0:LicenseInfo")]
        public License[] Licenses { get; set; }
    }

    /// <summary>
    /// One license line inside the LicenseInfo array of a customer.
    /// </summary>
    public class License
    {
        public string PartNumber { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Kept separate from ConsumedQty; the remaining count is not stored and has to be worked
        /// out from the two.
        /// </summary>
        public int AvailableQty { get; set; }       
        public int ConsumedQty { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string LicenseState { get; set; }
        public string PeriodState { get; set; }
        public string StatusMessage { get; set; }
    }
}
