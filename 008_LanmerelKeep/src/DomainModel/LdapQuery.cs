using System;
using System.Collections.Generic;

namespace Lanmerel.Keep.DomainModel
{
    public class LdapQuery : KeepObject
    {
        public string HostName { get; set; }

        public string BindPath { get; set; }

        public int Port { get; set; }

        public bool UseSsl { get; set; }

        /// <summary>
        /// Not currently used
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Not currently used
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// The interval between sync runs; its unit is not fixed by this class.
        /// </summary>
        public int Frequency { get; set; }

        public string Query { get; set; }

        /// <summary>
        /// Key-Value Pair, where the Key represents the Keep Person Field, and the value represents the LDAP Field
        /// </summary>
        public Dictionary<string, string> PersonFieldsMapping { get; set; }

        public DateTime? LastSyncTime { get; set; }

        /// <summary>
        /// Holds the last change number seen; it is null before the first sync.
        /// </summary>
        public long? LastUsnChanged { get; set; }

        /// <summary>
        /// Each nullable flag stays null when it has never been set, so code reading them must
        /// handle null.
        /// </summary>
        public bool? DirSync { get; set; }

        public bool? PreserveCards { get; set; }

        public bool? Disabled { get; set; }
    }
}
