using System;
using System.Linq;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// Represend the privillages of a user or group.
    /// </summary>
    [Obsolete("Not used in the current permissions model")]
    public class PermissionItem
    {
        /// <summary>
        /// The user the privileges apply to.
        /// </summary>
        public String UserId { get; set; }
        /// <summary>
        /// The common name of the user or group.
        /// </summary>
        public String CommonName { get; set; }

        public Privilege[] Privileges { get; set; }

        /// <summary>
        /// Joins privileges with "/", e.g. two privileges give "A/B"; null or empty gives "None".
        /// </summary>
        public String PrivilegesText()
        {
            if (Privileges == null || Privileges.Length == 0)
                return "None";
            return String.Join("/", Privileges.Select(x => x.ToString()));
        }
    }
}
