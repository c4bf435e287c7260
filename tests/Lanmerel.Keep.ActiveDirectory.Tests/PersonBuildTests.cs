using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using Xunit;
using static Lanmerel.Keep.ActiveDirectory.Tests.FieldsHelperTests;
using Context = Lanmerel.Keep.ActiveDirectory.GlobalContext.GlobalContext;

namespace Lanmerel.Keep.ActiveDirectory.Tests
{
    // The parts of a new person that BatchAddPeople builds from a directory entry without asking the server.
    public class PersonBuildTests
    {
        [Fact]
        public void Addresses_come_only_from_mapped_fields_that_have_a_value()
        {
            var mapping = new Dictionary<string, string> { { "Email", "mail" }, { "HomeAddress", "x" }, { "HomePhone", "homePhone" }, { "WorkPhone", "telephoneNumber" }, { "Mobile", " " } };
            var entry = Entry(("mail", new object[] { "ann@corp.example" }), ("streetaddress", new object[] { "1 Main St" }),
                ("telephonenumber", new object[] { "555-0100" }), ("mobile", new object[] { "555-0199" }));

            var addresses = Context.AddAddressInfosToList(mapping, entry);

            Assert.Equal(3, addresses.Count);
            Assert.Equal("Work", Assert.IsType<EmailAddressInfo>(addresses[0]).Type);
            Assert.Equal("1 Main St", Assert.IsType<MailingAddressInfo>(addresses[1]).Street);
            var phone = Assert.IsType<PhoneInfo>(addresses[2]);
            Assert.Equal(("Work", "555-0100"), (phone.Type, phone.Number));
        }

        [Fact]
        public async Task Cards_are_unique_numbers_disabled_with_the_account_and_a_pin_only_when_numeric()
        {
            var mapping = new Dictionary<string, string> { { "CardAssignments", "cards" }, { "Pin", "pin" } };
            var entry = Entry(("cards", new object[] { "100", "abc", "100", 200L }), ("pin", new object[] { "12a" }), ("useraccountcontrol", new object[] { 514L }));

            var cards = await Context.AddCardAssignmentInfosToList(mapping, entry);

            Assert.Equal(new[] { 100L, 200L }, cards.Select(c => c.EncodedCardNumber));
            Assert.All(cards, c => Assert.True(c.IsDisabled));
            Assert.All(cards, c => Assert.Null(c.PinCode));
            Assert.InRange(cards[0].ExpiresOn, DateTime.UtcNow.AddDays(364), DateTime.UtcNow.AddDays(366));
            // retainCards keeps the cards of a disabled account enabled.
            Assert.All(await Context.AddCardAssignmentInfosToList(mapping, entry, true), c => Assert.False(c.IsDisabled));
        }

        [Theory]
        [InlineData("enabled", false)]
        [InlineData("Enabled", true)]
        [InlineData("True", false)]
        public async Task A_mapped_EnableCards_value_decides_instead_of_the_account(string value, bool disabled)
        {
            var mapping = new Dictionary<string, string> { { "CardAssignments", "cards" }, { "EnableCards", "extensionAttribute1" }, { "Pin", "pin" } };
            var entry = Entry(("cards", new object[] { "7" }), ("extensionattribute1", new object[] { value }), ("pin", new object[] { "1234" }), ("useraccountcontrol", new object[] { 512L }));

            var card = (await Context.AddCardAssignmentInfosToList(mapping, entry)).Single();

            Assert.Equal(disabled, card.IsDisabled);
            Assert.Equal("1234", card.PinCode);
        }

        [Fact]
        public void Custom_form_values_are_stored_per_form_under_its_naming_convention()
        {
            var form = new GenericInfo
            {
                Values = JsonConvert.SerializeObject(new
                {
                    ApplicationName = "HR",
                    NamingConvention = 1,
                    XmlLayout = "<Form><Element Label=\"Employee Id\"/><Group><Element Label=\"Cost Center\"/></Group></Form>"
                })
            };
            var empty = new GenericInfo { Values = JsonConvert.SerializeObject(new { ApplicationName = "Other", XmlLayout = "<Form><Element Label=\"Locker\"/></Form>" }) };

            var items = Context.AddMetadataItemsToList(null, Entry(("employeeid", new object[] { "E-7" }), ("costcenter", new object[] { 31L })), new[] { form, null, empty });

            var item = Assert.Single(items);
            Assert.Equal("HR", item.Application);
            Assert.Equal("{\"employeeId\":\"E-7\",\"costCenter\":31}", item.Values);
        }
    }

    public class SyncRunnerCommandTests
    {
        private static EventMessageData Command(string eventType) => new EventMessageData
        {
            ObjectLinks = new[] { new ObjectLinkItem { Relation = "PublishingEventType", CommonName = eventType } }
        };

        [Fact]
        public void The_command_queue_holds_one_command_and_refuses_a_second()
        {
            var query = new LdapQueryInfo { Key = "q1", CommonName = "Staff", PersonFieldsMapping = new Dictionary<string, string>() };
            using (var runner = new SyncRunner(query, CancellationToken.None, null))
            {
                var deletion = Command("Ldap Initialize Deletion of Records");
                runner.AddToCommandQueue(deletion);
                runner.AddToCommandQueue(Command("Ldap Initialize Re-Synchronization"));

                var queue = (System.Collections.Concurrent.BlockingCollection<EventMessageData>)typeof(SyncRunner)
                    .GetProperty("CommandQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(runner);
                Assert.Same(deletion, Assert.Single(queue));
            }
        }
    }
}
