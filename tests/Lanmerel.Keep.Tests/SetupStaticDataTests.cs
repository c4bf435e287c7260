using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JsonConfig;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Lanmerel.Keep.Tests
{
    public class SetupStaticDataTests : ServerTestBase
    {
        public SetupStaticDataTests(KeepServerFixture server) : base(server) { }

        // The server's start made the KeepApi event types, so adding a person and logging in store audit events.
        [Fact]
        public async Task A_person_added_stores_its_audit_event()
        {
            var person = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = Unique("Audit "), GivenName = "Ada", Surname = "Audit" });
            var types = (await Client.GetEventTypesAsync(await Client.GetAppByApiKeyAsync(Root, "KeepApi"))).ToDictionary(x => x.Key, x => x.CommonName);

            List<EventMessageData> events = null;
            Assert.True(await Eventually(async () =>
            {
                events = (await Client.GetEventsAsync(Root)).ToList();
                return events.Any(x => x.MessageShort.StartsWith(person.CommonName));
            }, TimeSpan.FromSeconds(20)));
            Assert.Equal("Object Modified", types[events.First(x => x.MessageShort.StartsWith(person.CommonName)).EventTypeKey]);
            Assert.Contains(events, x => types.TryGetValue(x.EventTypeKey, out var name) && name == "User Login");
            Assert.Equal(10000, (await Client.GetSettingsForInstance(Root)).MaxCardHolders);
        }

        // The start also makes the KeepApi event types of password and TFA changes, alarm acknowledgements, visits and messages.
        [Fact]
        public async Task A_password_set_by_an_administrator_stores_its_audit_event()
        {
            var user = await Client.AddUserAsync(Root, new UserInfo { CommonName = "Sam", Username = Unique("sam") });
            await Client.ChangePasswordAsync(user, "FirstPassword1!");
            var types = (await Client.GetEventTypesAsync(await Client.GetAppByApiKeyAsync(Root, "KeepApi"))).ToList();
            var reset = types.Single(x => x.Monikers.Any(m => m.Nickname == "SetPasswordForUser"));

            Assert.True(await Eventually(async () => (await Client.GetEventsAsync(Root, forKeys: new[] { user.Key })).Any(x => x.EventTypeKey == reset.Key && x.MessageLong.Contains(user.Username)), TimeSpan.FromSeconds(20)));
            Assert.All(new[] { "LoginFailed", "PasswordChanged", "EnabledTFA", "RemovedTFA", "AddedAlarmAck", "VisitorStatusChanged", "PushNotificationSent", "PushNotificationFailed" },
                nickname => Assert.Single(types, x => x.Monikers.Any(m => m.Nickname == nickname)));
        }

        // Version32 (of the other version, out of the build) indexed the first moniker's nickname by the positional path
        // Monikers.0.Nickname; Version33, run here on the server's database as an upgrade from build 33 runs it, drops that index.
        [Fact]
        public async Task Version33_drops_the_moniker_index_made_by_version32()
        {
            var keepObjects = new MongoClient(Server.ConnectionString).GetDatabase(Server.DatabaseName).GetCollection<BsonDocument>("KeepObjects");
            await keepObjects.Indexes.CreateOneAsync(new CreateIndexModel<BsonDocument>(new BsonDocument { { "InstanceScopeId", 1 }, { "Monikers.0.Nickname", 1 } },
                new CreateIndexOptions<BsonDocument> { Name = "InstanceScopeMonikers", Unique = true, PartialFilterExpression = "{ 'Monikers.Nickname': { $exists: true } }" }));

            Config.SetUserConfig(Config.ParseJson(File.ReadAllText(Path.Combine(Server.Folder, "settings.conf"))));
            await SetupStaticData.Version33();

            var indexes = await (await keepObjects.Indexes.ListAsync()).ToListAsync();
            Assert.DoesNotContain(indexes, x => x["key"].AsBsonDocument.Contains("Monikers.0.Nickname"));
        }
    }
}
