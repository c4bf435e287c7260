using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.EventSubscriberWrapper;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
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
            _eventTypeKey = (await Client.AddEventTypeToAppAsync(app, new EventTypeInfo { CommonName = moniker.Nickname, Monikers = new[] { moniker }, Priority = 3, MessageTemplateLong = "Door {door}" })).Key;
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

        [Fact]
        public async Task Audit_texts_name_a_failed_login_a_sent_message_and_an_alarm_acknowledgement()
        {
            // Read where an SQS destination sends them: the acknowledgement's event type is not logged (neither stored nor on the hub).
            var queue = Unique("audit");
            await Client.AddCustomEventDestinationAsync(Root, new AwsSqsEventDestinationInfo
            {
                CommonName = queue, Enabled = true, MaxBatchSize = 10, QueueUri = Server.StandIns["aws-sqs"] + "/000000000000/" + queue
            });
            var username = Unique("fay");
            Assert.False((await new Client(Server.BaseAddress).LoginAsync(Server.RootInstance, username, "not the password")).Item1);
            var person = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = Unique("Pat "), GivenName = "Pat", Surname = "Person" });
            await Client.PushNotificationAsync(Root, new PushNotificationRequest { PushNotificationType = PushNotificationTypes.Sms, Message = "Hello", RecipientKeys = new[] { person.Key } });
            var moniker = await AddEventTypeAsync();
            await Client.PublishEventAsync(Root, _appKey, moniker, DateTime.UtcNow, new { door = "side" });
            EventMessageData alarm = null;
            Assert.True(await Eventually(async () => (alarm = (await Client.GetEventsAsync(Root)).FirstOrDefault(x => x.EventTypeKey == _eventTypeKey)) != null, TimeSpan.FromSeconds(20)));
            await Client.AddAlarmAcknowledgementAsync(alarm, new AlarmAcknowledgementItem { Comment = "seen" });

            var me = (await Client.GetCurrentUserAsync()).CommonName;
            var sent = Path.Combine(Server.Folder, "aws-sqs", queue + ".jsonl");
            foreach (var text in new[] { $"{username} login failed", $"Message sent to {person.CommonName} by {me}", $"Door side acknowledgement updated by {me}" })
                Assert.True(await Eventually(() => Task.FromResult(File.Exists(sent) && File.ReadAllText(sent).Contains(text)), TimeSpan.FromSeconds(40)), text);
        }
    }
}
