using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;


namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// Plain property bag for one permissions-change event; no members are required, so any
    /// property may be null when the event feed does not supply it.
    /// </summary>
    public class PermissionsModEventData
    {
        public string ClientDeviceId { get; set; }
        public string CommonName { get; set; }
        public string Href { get; set; }
        public string Key { get; set; }
        public string[] Types { get; set; }

        /// <summary>
        /// The user the permission revolves around
        /// </summary>
        public ObjectLinkItem User { get; set; }

        /// <summary>
        /// The credential the permissions revolves around
        /// </summary>
        public ObjectLinkItem Credential { get; set; }

        /// <summary>
        /// String form of the new permission set, kept separately from CurrentPermissionSet;
        /// nothing here keeps the two in agreement.
        /// </summary>
        public string CurrentPermissions { get; set; }

        /// <summary>
        /// The list of privileges is this new permissions set.
        /// </summary>
        public Privilege[] CurrentPermissionSet { get; set; }
        /// <summary>
        /// String form of the earlier permission set; like OldPermissionSet it may be null when no
        /// prior permissions are reported.
        /// </summary>
        public string OldPermissions { get; set; }

        /// <summary>
        /// The list of privileges is this old permissions set.
        /// </summary>
        public Privilege[] OldPermissionSet { get; set; }

    }
    
}
