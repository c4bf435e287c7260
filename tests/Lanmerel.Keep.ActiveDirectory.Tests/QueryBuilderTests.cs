using System.Collections.Generic;
using System.Linq;
using Lanmerel.Keep.ActiveDirectory.Helpers;
using Xunit;

namespace Lanmerel.Keep.ActiveDirectory.Tests
{
    public class QueryBuilderTests
    {
        [Fact]
        public void The_incremental_filter_is_anded_to_the_query_as_SyncRunner_builds_it()
        {
            Assert.Equal("(&(objectClass=user)(usnChanged>=1001))", QueryBuilder.And("objectClass=user", QueryBuilder.ParseParmater("usnChanged", "1001", ">=")));
            // No position yet (LastUsnChanged null): the filter part is empty and left out.
            Assert.Equal("(&(objectClass=user))", QueryBuilder.And("(objectClass=user)", QueryBuilder.ParseParmater("usnChanged", null, ">=")));
        }

        [Fact]
        public void A_value_with_parentheses_is_escaped_and_the_filter_stays_balanced()
        {
            Assert.Equal("(&(objectClass=user)(department=Sales \\28EMEA\\29))", QueryBuilder.And("objectClass=user", QueryBuilder.ParseParmater("department", "Sales (EMEA)", "=")));
        }

        [Fact]
        public void An_unbalanced_query_is_returned_unchanged_and_Or_wraps_the_right_side_only_where_needed()
        {
            Assert.Equal("(&(objectClass=user)", QueryBuilder.And("(&(objectClass=user)", "(sn=Lee)"));
            Assert.Equal("(|(sn=Lee)(sn=Li))", QueryBuilder.Or("sn=Lee", "(sn=Li)"));
        }

        [Fact]
        public void DirectoryEntry_paths_get_the_LDAP_prefix_a_non_default_port_and_the_bind_path()
        {
            Assert.Equal("LDAP://dc1:636/DC=corp,DC=example", "ldaps://dc1".ParseHostName(636, "DC=corp,DC=example"));
            Assert.Equal("LDAP://DC=corp", "".ParseHostName(389, "DC=corp"));
            Assert.Null("".ParseHostName(389, null));
        }

        [Fact]
        public void Records_are_processed_in_groups_of_at_most_500()
        {
            // SyncRunnerProccessingHelp is internal; SyncRunner calls SplitList(items, MaxBatchSize = 500).
            var split = typeof(SyncRunner).Assembly.GetType("Lanmerel.Keep.ActiveDirectory.Helpers.SyncRunnerProccessingHelp")
                .GetMethod("SplitList").MakeGenericMethod(typeof(int));

            var groups = ((IEnumerable<List<int>>)split.Invoke(null, new object[] { Enumerable.Range(0, 1200).ToList(), 500 })).ToList();

            Assert.Equal(new[] { 500, 500, 200 }, groups.Select(g => g.Count));
            Assert.Equal(1199, groups.Last().Last());
        }
    }
}
