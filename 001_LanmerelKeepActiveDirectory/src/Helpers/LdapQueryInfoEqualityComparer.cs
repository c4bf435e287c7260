/*
 * Decides when two LDAP query configurations count as the same, for hashed collections or LINQ set
 * operations. Equals compares the connection, schedule and sync settings one by one, plus the
 * field mapping as key-sorted sequences. Properties it does not list, such as Metadata, do not
 * affect equality. GetHashCode mixes only host, bind path, query and user name, all of which
 * Equals also compares, so equal objects hash alike.
 */
using System.Linq;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;

namespace Lanmerel.Keep.ActiveDirectory.Helpers
{
    class LdapQueryInfoEqualityComparer : IEqualityComparer<LdapQueryInfo>
    {
        public bool Equals(LdapQueryInfo x, LdapQueryInfo y)
        {
            //Check whether the object are the same reference.
            if (ReferenceEquals(x, y))
                return true;

            //Check whether any of the objects is null.
            if (x is null || y is null)
                return false;

            if (x.UseSsl != y.UseSsl) return false;

            if (x.LastUsnChanged != y.LastUsnChanged) return false;

            if (x.Frequency != y.Frequency) return false;

            if (x.BindPath != y.BindPath) return false;

            if (x.HostName != y.HostName) return false;

            if (x.Password != y.Password) return false;

            if (x.Query != y.Query) return false;

            if (x.UserName != y.UserName) return false;

            if (x.DirSync != y.DirSync) return false;

            if (x.Disabled != y.Disabled) return false;

            if (x.PreserveCards != y.PreserveCards) return false;


            // Sorting by key makes mappings holding the same pairs equal regardless of their
            // insertion order.
            return
                x.PersonFieldsMapping.OrderBy(kvp => kvp.Key)
                    .SequenceEqual(y.PersonFieldsMapping.OrderBy(kvp => kvp.Key));
        }

        public int GetHashCode(LdapQueryInfo obj)
        {
            if (obj is null)
                return 0;

            unchecked
            {
                // Multiply-and-add with 17 and 31; unchecked lets the products wrap instead of
                // throwing on overflow.
                var hash = 17;
                hash = hash * 31 + (obj.HostName?.GetHashCode() ?? 0);
                hash = hash * 31 + (obj.BindPath?.GetHashCode() ?? 0);
                hash = hash * 31 + (obj.Query?.GetHashCode() ?? 0);
                hash = hash * 31 + (obj.UserName?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
