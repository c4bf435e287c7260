using System;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using Xunit;

namespace Lanmerel.Keep.Tests
{
    public class PeopleTests : ServerTestBase
    {
        public PeopleTests(KeepServerFixture server) : base(server) { }

        [Fact]
        public async Task A_person_with_a_card_and_an_address_is_added_read_updated_and_deleted()
        {
            var surname = Unique("Doe");
            var person = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = "Jane " + surname, GivenName = "Jane", Surname = surname });

            var address = await Client.AddAddressAsync(person, new EmailAddressInfo { Type = "Work", MailTo = "jane@example.test" });
            var card = await Client.AddCardAssignmentAsync(person, new CardAssignmentInfo
            {
                EncodedCardNumber = 4242, DisplayCardNumber = "4242", ActiveOn = DateTime.UtcNow.AddDays(-1), ExpiresOn = DateTime.UtcNow.AddYears(1)
            });

            Assert.Contains(await Client.GetAddressesForPersonAsync(person), x => (x as EmailAddressInfo)?.MailTo == "jane@example.test");
            Assert.Contains(await Client.GetCardAssignmentsForPersonAsync(person), x => x.EncodedCardNumber == 4242);

            person = await Client.GetByHrefAsync<PersonInfo>(person.Href);
            person.GivenName = "Janet";
            await Client.UpdatePersonAsync(person);
            Assert.Equal("Janet", (await Client.GetByHrefAsync<PersonInfo>(person.Href)).GivenName);

            // Deleting a card assignment expires it.
            await Client.DeleteCardAssignmentAsync(card);
            Assert.True((await Client.GetCardAssignmentsForPersonAsync(person)).Single().ExpiresOn <= DateTime.UtcNow.AddMinutes(1));
            await Client.DeleteAddressAsync(address);
            Assert.DoesNotContain(await Client.GetAddressesForPersonAsync(person) ?? new AddressInfo[0], x => x.Key == address.Key);

            await Client.DeletePersonAsync(person);
        }

        [Fact]
        public async Task The_search_finds_a_person_by_a_word_of_the_name_in_any_case()
        {
            var surname = Unique("Searched");
            var person = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = "Jane " + surname, GivenName = "Jane", Surname = surname });

            // As the main window's search sends a word, alone or after a type filter (a full-text search on the server).
            Assert.Contains(await Client.SearchAsync(Root, surname.ToLower()), x => x.Key == person.Key);
            Assert.Contains(await Client.SearchAsync(Root, "type:Person " + surname.ToUpper()), x => x.Key == person.Key);
            Assert.DoesNotContain(await Client.SearchAsync(Root, "type:Person " + Unique("Nobody")), x => x.Key == person.Key);
        }
    }
}
