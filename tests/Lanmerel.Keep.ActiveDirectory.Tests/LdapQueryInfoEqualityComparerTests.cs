using System;
using System.Collections.Generic;
using Lanmerel.Keep.WebApi.Model;
using Xunit;

namespace Lanmerel.Keep.ActiveDirectory.Tests
{
    public class LdapQueryInfoEqualityComparerTests
    {
        // The comparer is internal: SyncRunner rebuilds its DirectoryEntry only when it says "changed".
        private static readonly IEqualityComparer<LdapQueryInfo> Comparer = (IEqualityComparer<LdapQueryInfo>)Activator.CreateInstance(
            typeof(SyncRunner).Assembly.GetType("Lanmerel.Keep.ActiveDirectory.Helpers.LdapQueryInfoEqualityComparer"));

        private static LdapQueryInfo Query(Dictionary<string, string> mapping, int frequency = 15000) => new LdapQueryInfo
        {
            Key = "q1", HostName = "dc1", BindPath = "DC=corp", Query = "(objectClass=user)", UserName = "svc", Frequency = frequency, PersonFieldsMapping = mapping
        };

        [Fact]
        public void The_field_mapping_is_compared_regardless_of_order()
        {
            var a = Query(new Dictionary<string, string> { { "GivenName", "givenName" }, { "Surname", "sn" } });
            var b = Query(new Dictionary<string, string> { { "Surname", "sn" }, { "GivenName", "givenName" } });

            Assert.True(Comparer.Equals(a, b));
            Assert.Equal(Comparer.GetHashCode(a), Comparer.GetHashCode(b));
        }

        [Fact]
        public void A_changed_setting_or_mapping_value_makes_the_queries_differ()
        {
            var mapping = new Dictionary<string, string> { { "Surname", "sn" } };

            Assert.False(Comparer.Equals(Query(mapping), Query(mapping, 60000)));
            Assert.False(Comparer.Equals(Query(mapping), Query(new Dictionary<string, string> { { "Surname", "surname" } })));
            Assert.False(Comparer.Equals(Query(mapping), null));
        }
    }
}
