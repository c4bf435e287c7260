using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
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
    }
}
