using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lanmerel.Keep.Tests
{
    /// <summary>
    /// The server's jobs that call outside services, against the stand-ins the fixture starts
    /// (stubs/aws-sns, aws-s3, engage-api, sso-provider).
    /// </summary>
    public class OutsideServiceTests : ServerTestBase
    {
        public OutsideServiceTests(KeepServerFixture server) : base(server) { }

        [Fact]
        public async Task An_event_posted_to_the_sink_reaches_the_enabled_SNS_destination_only()
        {
            var topic = "arn:aws:sns:us-east-1:000000000000:" + Unique("events");
            await Client.AddCustomEventDestinationAsync(Root, new AwsSnsEventDestinationInfo { CommonName = Unique("on"), Enabled = true, TopicArn = topic });
            await Client.AddCustomEventDestinationAsync(Root, new AwsSnsEventDestinationInfo { CommonName = Unique("off"), Enabled = false, TopicArn = topic + "off" });
            var appKey = Unique("tests");
            var moniker = new MonikerItem { Namespace = "TestEvents", Nickname = Unique("Door") };
            var type = (await KeepServerFixture.AddServiceAppAsync(Client, Root, appKey, moniker)).Single();

            await Client.PublishEventAsync(Root, appKey, moniker, DateTime.UtcNow, new { door = "front" });

            var published = Path.Combine(Server.Folder, "aws-sns", "published.jsonl");
            // The event as the worker serialises it (MongoDB's JSON), beside the server's own audit events.
            var messages = await KeepServerFixture.Eventually(() => Task.FromResult(File.ReadAllLines(published).Select(JObject.Parse).ToList()),
                x => x.Any(m => (string)m["TopicArn"] == topic && ((string)m["Message"]).Contains($"\"EventTypeKey\" : \"{type.Key}\"")), 30);
            Assert.Contains(messages, m => (string)m["TopicArn"] == topic && ((string)m["Message"]).Contains($"\"EventTypeKey\" : \"{type.Key}\""));
            Assert.DoesNotContain(messages, m => (string)m["TopicArn"] == topic + "off");
        }

        // An SQS destination (batches of at most 10) of the stand-in's queue, and an app with one event type to publish to it.
        async Task<(string AppKey, MonikerItem Moniker, EventTypeInfo Type)> AddSqsDestinationAsync(string queue)
        {
            await Client.AddCustomEventDestinationAsync(Root, new AwsSqsEventDestinationInfo
            {
                CommonName = queue, Enabled = true, MaxBatchSize = 10, QueueUri = Server.StandIns["aws-sqs"] + "/000000000000/" + queue
            });
            var appKey = Unique("tests");
            var moniker = new MonikerItem { Namespace = "TestEvents", Nickname = Unique("Door") };
            return (appKey, moniker, (await KeepServerFixture.AddServiceAppAsync(Client, Root, appKey, moniker)).Single());
        }

        // The messages of the event type that the SQS stand-in keeps for the queue.
        Task<List<string>> SentToQueueAsync(string queue, EventTypeInfo type)
        {
            var sent = Path.Combine(Server.Folder, "aws-sqs", queue + ".jsonl");
            return Task.FromResult(File.Exists(sent) ? File.ReadAllLines(sent).Where(x => x.Contains(type.Key)).ToList() : new List<string>());
        }

        [Fact]
        public async Task Events_posted_to_the_sink_reach_an_SQS_destination_in_batches_of_at_most_its_size()
        {
            var queue = Unique("queue");
            var (appKey, moniker, type) = await AddSqsDestinationAsync(queue);

            for (var i = 0; i < 12; i++)
                await Client.PublishEventAsync(Root, appKey, moniker, DateTime.UtcNow, new { door = i });

            // SQS refuses a batch of more than 10 entries: each event arrives once the batches are cut at the destination's size.
            var mine = await KeepServerFixture.Eventually(() => SentToQueueAsync(queue, type),
                x => x.Count == 12, 40);
            Assert.Equal(12, mine.Count);
        }

        [Fact]
        public async Task Large_events_reach_an_SQS_destination_in_batches_of_at_most_1_MiB()
        {
            var queue = Unique("large");
            var (appKey, moniker, type) = await AddSqsDestinationAsync(queue);

            // Ten events of a door named in 80,000 three-byte characters, 240 KB of UTF-8 each: four pass 1 MiB of bytes though not of
            // characters, so the batch is cut before the message that would pass it, and each arrives with the name whole.
            var door = new ObjectLinkItem { LinkedObjectKey = type.Key, CommonName = new string('\u9580', 80000), Relation = "Door" };
            for (var i = 0; i < 10; i++)
                await Client.PublishEventAsync(Root, appKey, moniker, DateTime.UtcNow, new { door = i }, door);

            var mine = await KeepServerFixture.Eventually(() => SentToQueueAsync(queue, type),
                x => x.Count == 10, 40);
            Assert.Equal(10, mine.Count);
            Assert.All(mine, m => Assert.Contains($"\"CommonName\" : \"{door.CommonName}\"", (string)JObject.Parse(m)["MessageBody"]));
        }

        [Fact]
        public async Task A_burst_of_events_reaches_an_SQS_destination_whole_while_its_timer_sends_a_batch()
        {
            var queue = Unique("burst");
            var (appKey, moniker, type) = await AddSqsDestinationAsync(queue);

            // The first event starts the destination's timer, which sends what is buffered every 10 s: the burst, from ten
            // publishers at once, spans its next two sends.
            var published = 1;
            await Client.PublishEventAsync(Root, appKey, moniker, DateTime.UtcNow, new { door = 0 });
            await Task.Delay(9000);
            var until = DateTime.UtcNow.AddSeconds(12);
            await Task.WhenAll(Enumerable.Range(0, 10).Select(async w =>
            {
                while (DateTime.UtcNow < until)
                    await Client.PublishEventAsync(Root, appKey, moniker, DateTime.UtcNow, new { door = Interlocked.Increment(ref published) });
            }));

            var mine = await KeepServerFixture.Eventually(() => SentToQueueAsync(queue, type),
                x => x.Count == published, 40);
            Assert.Equal(published, mine.Count);
        }

        [Fact]
        public async Task An_Engage_site_created_through_the_client_is_read_back_from_Engage()
        {
            var site = await Client.AddEngageSiteAsync(Root, new EngageSiteInfo { CommonName = Unique("site") });

            using (var engage = new HttpClient { BaseAddress = new Uri(Server.StandIns["engage-api"]) })
            {
                engage.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(Server.EngageAccount)));
                var registered = JObject.Parse(await engage.GetStringAsync("engage/sites/" + site.SiteReference));
                Assert.Equal(site.CommonName, (string)registered["CommonName"]);
                Assert.Equal(site.SiteKeyBase64, (string)registered["SiteKeyBase64"]);
                // 501 locks commissioned to the site: the server reads them in two pages of 500.
                var locks = Enumerable.Range(0, 501).Select(i => new { FriendlyName = "Lock " + i, SerialNumberShort = i.ToString(), DeviceType = "LEB" });
                (await engage.PostAsync("engage/devices/site/" + site.SiteReference, new StringContent(JsonConvert.SerializeObject(locks), Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            }

            var imported = (await Client.ImportEngageDevicesAsync(site)).ToList();
            Assert.Equal(Enumerable.Range(0, 501).Select(i => "Lock " + i), imported.Select(x => x.CommonName));
            // One site per instance.
            await Assert.ThrowsAnyAsync<Exception>(() => Client.AddEngageSiteAsync(Root, new EngageSiteInfo { CommonName = Unique("second") }));
        }

        [Fact]
        public async Task An_SSO_token_of_the_provider_signs_in_its_user_and_others_are_refused()
        {
            var issuer = Server.StandIns["sso-provider"] + "/oauth2/default";
            using (var http = new HttpClient())
            {
                async Task<HttpResponseMessage> SignIn(string token) =>
                    await http.PostAsync($"{Server.BaseAddress}sso/{Server.RootInstance}", new StringContent(JsonConvert.SerializeObject(token), Encoding.UTF8, "application/json"));
                async Task<string> ProviderToken(string username) => (string)JObject.Parse(await (await http.PostAsync(issuer + "/v1/token",
                    new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = username }))).Content.ReadAsStringAsync())["access_token"];

                var login = await SignIn(await ProviderToken(Server.ServiceAccount));
                var answer = JObject.Parse(await login.Content.ReadAsStringAsync());
                Assert.Equal(HttpStatusCode.OK, login.StatusCode);
                Assert.Equal($@"{Server.RootInstance}\{Server.ServiceAccount}", (string)answer["userName"]);
                using (var call = new HttpRequestMessage(HttpMethod.Get, Server.BaseAddress + "api/currentUser"))
                {
                    call.Headers.Authorization = new AuthenticationHeaderValue("Bearer", (string)answer["access_token"]);
                    Assert.Equal(HttpStatusCode.OK, (await http.SendAsync(call)).StatusCode);
                }

                Assert.Equal(HttpStatusCode.Forbidden, (await SignIn(await ProviderToken(Unique("nobody")))).StatusCode);
                var foreign = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(issuer, null, new[] { new Claim("sub", Server.ServiceAccount) },
                    null, DateTime.UtcNow.AddHours(1), new SigningCredentials(new RsaSecurityKey(RSA.Create(2048)), SecurityAlgorithms.RsaSha256)));
                Assert.Equal(HttpStatusCode.Forbidden, (await SignIn(foreign)).StatusCode);
            }
        }
    }
}
