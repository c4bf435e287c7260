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
    }
}
