using System;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.EventSubscriberWrapper;
using Lanmerel.Keep.WebApi.Model;
using Xunit;

namespace Lanmerel.Keep.Tests
{
    public class EventTests : ServerTestBase
    {
        public EventTests(KeepServerFixture server) : base(server) { }

        string _appKey;
        string _eventTypeKey;

        // An app of the tests' own (the sink refuses the server's KeepApi key), an event type of it, and the
        // right for the service account to publish it.
        async Task<MonikerItem> AddEventTypeAsync()
        {
            _appKey = Unique("tests");
            var app = await Client.AddAppAsync(Root, new AppInfo { CommonName = _appKey, ApiKey = _appKey });
            var moniker = new MonikerItem { Namespace = "TestEvents", Nickname = Unique("Door") };
            _eventTypeKey = (await Client.AddEventTypeToAppAsync(app, new EventTypeInfo { CommonName = moniker.Nickname, Monikers = new[] { moniker }, Priority = 3 })).Key;
            var me = await Client.GetCurrentUserAsync();
            await Client.AddOperationRightsAsync(Root, _appKey, me.Key,
                new OperationRightInfo { CommonName = "publish", System = "*", Actions = new[] { "*" }, GrantType = GrantTypes.Grant, Enabled = true });
            return moniker;
        }

        [Fact]
        public async Task An_event_posted_to_the_sink_is_read_back()
        {
            var moniker = await AddEventTypeAsync();

            await Client.PublishEventAsync(Root, _appKey, moniker, DateTime.UtcNow, new { door = "front" });

            EventMessageData found = null;
            Assert.True(await Eventually(async () =>
            {
                found = (await Client.GetEventsAsync(Root)).FirstOrDefault(x => x.EventTypeKey == _eventTypeKey);
                return found != null;
            }, TimeSpan.FromSeconds(20)));
            Assert.Equal(3, found.Priority);
        }

        [Fact]
        public async Task The_events_hub_pushes_a_posted_event_to_a_subscriber()
        {
            var moniker = await AddEventTypeAsync();
            var received = new TaskCompletionSource<EventMessageData>();
            var subscriber = new Subscriber(Client);
            subscriber.ReceiveEventData += (sender, e) =>
            {
                if (e.Data.EventTypeKey == _eventTypeKey)
                    received.TrySetResult(e.Data);
                return Task.CompletedTask;
            };
            try
            {
                Assert.True(await subscriber.ConnectForSignalAsync("EventsHub", null, null));

                await Client.PublishEventAsync(Root, _appKey, moniker, DateTime.UtcNow, new { door = "back" });

                var first = await Task.WhenAny(received.Task, Task.Delay(TimeSpan.FromSeconds(30)));
                Assert.Same(received.Task, first);
                Assert.Equal(Root.Key, received.Task.Result.InFolderKey);
            }
            finally
            {
                subscriber.DisconnectFromSignal(TimeSpan.FromSeconds(5));
            }
        }
    }
}
