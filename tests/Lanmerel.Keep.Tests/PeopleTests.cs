using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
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
        public async Task A_person_whose_mobile_credential_cannot_be_revoked_is_kept_when_the_delete_is_refused()
        {
            var surname = Unique("Mobile");
            var person = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = "Mo " + surname, GivenName = "Mo", Surname = surname });
            await Client.AddCardAssignmentAsync(person, new CardAssignmentInfo
            {
                EncodedCardNumber = 4343, DisplayCardNumber = "4343", OrigoCredentialId = 7, ActiveOn = DateTime.UtcNow.AddDays(-1), ExpiresOn = DateTime.UtcNow.AddYears(1)
            });

            // The root instance has no Origo configuration, so the mobile credential can't be revoked: the delete is refused and the person stays.
            await Assert.ThrowsAsync<FailedOutcomeException>(() => Client.DeletePersonAsync(person));
            Assert.Equal(person.Key, (await Client.GetByHrefAsync<PersonInfo>(person.Href)).Key);
        }

        [Fact]
        public async Task A_person_added_in_a_batch_is_listed_in_its_folder()
        {
            var surname = Unique("Batch");
            Assert.Equal(1, await Client.AddPeopleBatchAsync(Root, new[] { new PersonInfo { CommonName = "Jane " + surname, GivenName = "Jane", Surname = surname } }));

            Assert.Contains(await Client.GetPeopleAsync(Root), x => x.Surname == surname);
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

        [Fact]
        public async Task A_level_taken_from_three_is_the_change_read_back_a_sub_folder_person_gets_an_account_and_a_keepLookup_finds_the_rest_and_the_folder()
        {
            var person = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = Unique("Lee "), GivenName = "Lee", Surname = "Levels" });
            var levels = new List<AccessLevelInfo>();
            foreach (var name in new[] { "A ", "B ", "C " })
            {
                levels.Add(await Client.AddAccessLevelAsync(Root, new AccessLevelInfo { CommonName = Unique(name) }));
                await Client.SetAccessLevelForPersonAsync(person, levels.Last());
            }

            await Client.RemoveAccessLevelFromPersonAsync(person, levels[0]);
            Assert.Equal(2, (await Client.GetAccessLevelsForPersonAsync(person)).Count());
            // The published change, read back with its data through {folder}/events, holds the removed level.
            BsonDocument change = null;
            Assert.True(await Eventually(async () => (change = (await Client.GetEventsAsync(Root, forKeys: new[] { person.Key }))
                .Select(x => x.EventDataBsonBase64?.ToBsonDocumentFromBase64()).FirstOrDefault(x => x?["Action"] == "DELETE")) != null, TimeSpan.FromSeconds(20)));
            Assert.Equal(levels[0].Key, change["BeforeData"]["Key"]);

            // The person screen's User tab and the user screen's password, for a person and user in a sub-folder.
            var folder = await Client.AddChildFolderAsync(Root, Unique("Wing "));
            var user = await Client.AddUserAsync(folder, new UserInfo { CommonName = "Wing user", Username = Unique("wing") });
            await Client.SetUserForPersonAsync(await Client.AddPersonAsync(folder, new PersonInfo { CommonName = Unique("Wu "), GivenName = "Wu", Surname = "Wing" }), user);
            await Client.ChangePasswordAsync(user, "WingPassword1!");

            // As the Access Rights report looks up a person's levels.
            var rows = await Client.AggregateAsync(Root, "KeepObjects", new[]
            {
                new BsonDocument("$match", new BsonDocument("_id", ObjectId.Parse(person.Key))), new BsonDocument("$unwind", "$ObjectLinks"),
                new BsonDocument("$match", new BsonDocument("ObjectLinks.Relation", "AccessLevel")),
                new BsonDocument("$keepLookup", new BsonDocument { { "as", "AccessLevel" }, { "localField", "ObjectLinks.LinkedObjectId" } }),
                // As the VAR License report looks up a licence's instance: here the folder the aggregate runs on.
                new BsonDocument("$keepLookup", new BsonDocument { { "as", "Instance" }, { "localField", "InFolderId" } })
            });
            Assert.Equal(levels.Skip(1).Select(x => x.CommonName).OrderBy(x => x), rows.Select(x => x["AccessLevel"]["CommonName"].AsString).OrderBy(x => x));
            Assert.All(rows, x => Assert.Equal(Root.Key, x["Instance"]["_id"].ToString()));
        }
    }
}
