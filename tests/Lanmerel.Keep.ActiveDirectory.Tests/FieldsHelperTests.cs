using System;
using System.Collections.Generic;
using System.Linq;
using Lanmerel.Keep.ActiveDirectory.Helpers;
using Lanmerel.Keep.ActiveDirectory.Models;
using Lanmerel.Keep.WebApi.Model;
using Xunit;

namespace Lanmerel.Keep.ActiveDirectory.Tests
{
    // Directory entries reach the helpers as QueryProcessor hands them on: attribute name -> values,
    // after a JSON round trip (numbers are longs) in a case-insensitive dictionary.
    public class FieldsHelperTests
    {
        internal static Dictionary<string, IEnumerable<object>> Entry(params (string, object[])[] attributes) =>
            attributes.ToDictionary(a => a.Item1, a => (IEnumerable<object>)a.Item2, StringComparer.InvariantCultureIgnoreCase);

        [Fact]
        public void UpdatePersonInfo_maps_single_values_whatever_the_case_and_names_the_person()
        {
            var mapping = new Dictionary<string, string> { { "GivenName", "givenName" }, { "Surname", "sn" }, { "CardAssignments", "employeeNumber" } };
            var entry = new Dictionary<string, IEnumerable<object>> { { "GIVENNAME", new object[] { "Ann" } }, { "sn", new object[] { "Lee" } }, { "employeenumber", new object[] { "42" } } };

            var (person, updated) = FieldsHelper.UpdatePersonInfo(new PersonInfo(), mapping, entry);

            Assert.True(updated);
            Assert.Equal("Ann", person.GivenName);
            Assert.Equal("Lee", person.Surname);
            Assert.Equal("Lee, Ann", person.CommonName);
            Assert.Empty(person.CardAssignments);
        }

        [Fact]
        public void UpdatePersonInfo_counts_neither_an_equal_value_nor_a_multi_valued_attribute_as_a_change()
        {
            var person = new PersonInfo { CommonName = "Lee, Ann", GivenName = "Ann", Surname = "Lee" };
            var mapping = new Dictionary<string, string> { { "GivenName", "givenName" }, { "Surname", "sn" } };

            var (same, updated) = FieldsHelper.UpdatePersonInfo(person, mapping, Entry(("givenName", new object[] { "Ann" }), ("sn", new object[] { "Lee", "Li" })));

            Assert.False(updated);
            Assert.Equal("Lee", same.Surname);
        }

        [Theory]
        [InlineData(514L, true)]
        [InlineData(512L, false)]
        public void CheckForDisabled_reads_the_disabled_bit_of_userAccountControl(long userAccountControl, bool disabled)
        {
            Assert.Equal(disabled, FieldsHelper.CheckForDisabled(Entry(("useraccountcontrol", new object[] { userAccountControl }))));
        }

        [Fact]
        public void CheckForDeletion_is_true_only_for_a_tombstone()
        {
            Assert.True(FieldsHelper.CheckForDeletion(Entry(("isdeleted", new object[] { true }))));
            Assert.False(FieldsHelper.CheckForDeletion(Entry(("sn", new object[] { "Lee" }))));
        }

        [Fact]
        public void GetValues_gives_empty_for_no_name_null_for_a_missing_attribute_and_drops_values_of_another_type()
        {
            var entry = Entry(("memberOf", new object[] { "Doors", 7L, "Lobby" }));

            Assert.Empty(FieldsHelper.GetValues<string>("", entry));
            Assert.Null(FieldsHelper.GetValues<string>("department", entry));
            Assert.Equal(new[] { "Doors", "Lobby" }, FieldsHelper.GetValues<string>("memberOf", entry));
        }

        [Fact]
        public void GetMailingAddress_takes_the_country_code_when_the_country_name_is_missing()
        {
            var address = FieldsHelper.GetMailingAddress(Entry(("streetaddress", new object[] { "1 Main St" }), ("l", new object[] { "Springfield" }), ("c", new object[] { "US" })));

            Assert.Equal("US", address.Country);
            Assert.Equal("Springfield", address.City);
            Assert.Equal("Home", address.Type);
        }

        [Fact]
        public void PersonMetaData_falls_back_to_entryCSN_and_modifyTimestamp_of_a_plain_LDAP_server()
        {
            var changed = new DateTime(2024, 5, 1, 8, 30, 0);
            var meta = PersonMetaData.GetPersonMetaDataFromProperties(Entry(("entrycsn", new object[] { "20240501083000Z#000000#000#000000" }), ("modifytimestamp", new object[] { changed })));

            Assert.Equal("20240501083000Z#000000#000#000000", meta.uSnChanged);
            Assert.Equal(DateTimeKind.Utc, meta.whenChanged.Kind);
            Assert.Equal(changed.Ticks, meta.whenChanged.Ticks);
            Assert.False(meta.Equals(new PersonMetaData { uSnChanged = meta.uSnChanged }));
        }
    }
}
