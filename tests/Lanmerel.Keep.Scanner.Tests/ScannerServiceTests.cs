using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Lanmerel.Keep.Scanner.Helpers;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.EventSubscriberWrapper;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using Xunit;
using static Lanmerel.Keep.Tests.Shared.KeepServerFixture;

namespace Lanmerel.Keep.Scanner.Tests
{
    /// <summary>
    /// The scanner service through its own start (007's Program under the Topshelf stand-in, as the README runs it)
    /// against the running server.
    /// </summary>
    [Collection(KeepServerFixture.Collection)]
    public class ScannerServiceTests
    {
        const string AppKey = "LanmerelScanner";
        readonly KeepServerFixture server;

        public ScannerServiceTests(KeepServerFixture server)
        {
            this.server = server;
        }

        // The service program with its libraries in a folder of its own: it writes settings.conf into the current
        // folder and reads it beside itself (the test's own folder holds the server's settings.conf).
        static string CopyService()
        {
            var from = Path.GetDirectoryName(new Uri(typeof(EntryPoint).Assembly.CodeBase).LocalPath);
            var to = Path.Combine(Path.GetTempPath(), "scanner" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from).Where(f => Path.GetFileName(f) != "settings.conf"))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            return to;
        }

        [Fact]
        public async Task An_initiate_scan_for_this_scanner_comes_back_as_a_failure_event_and_one_for_another_scanner_is_ignored()
        {
            var (client, root) = await server.LoginAsync();
            // The service only finds its app and event types: an administrator adds them (here the test).
            var types = await AddServiceAppAsync(client, root, AppKey,
                new MonikerItem { Namespace = "LanmerelScanner", Nickname = "Initiate Scan" },
                new MonikerItem { Namespace = "LanmerelScannerEvents", Nickname = "lanmerelScanner:1" },
                new MonikerItem { Namespace = "LanmerelScannerEvents", Nickname = "lanmerelScanner:2" });

            var output = new StringBuilder();
            var service = Start("mono", $"Lanmerel.Keep.Scanner.Service.exe -url {server.BaseAddress.TrimEnd('/')} -iName {server.RootInstance} -n {server.ServiceAccount} -p {server.Password} -scannerName Desk1",
                CopyService(), line => { lock (output) output.AppendLine(line); });
            try
            {
                Assert.True(await Eventually(() => { lock (output) return Task.FromResult(output.ToString().Contains("LanmerelScanner started.")); }), "service output:\n" + output);
                await Task.Delay(TimeSpan.FromSeconds(2)); // the hub connection is made by StartAsync itself; let it settle

                // The replies come back on the events hub, which carries the event's data.
                var replyTypes = types.Where(x => x.CommonName.StartsWith("lanmerelScanner:")).ToDictionary(x => x.Key, x => x.CommonName);
                var replies = new List<Tuple<string, BsonDocument>>();
                var subscriber = new Subscriber(client);
                subscriber.ReceiveEventData += (sender, e) =>
                {
                    if (replyTypes.ContainsKey(e.Data.EventTypeKey))
                        lock (replies) replies.Add(Tuple.Create(replyTypes[e.Data.EventTypeKey], e.Data.EventDataBsonBase64.BsonBase64ToBsonDocument()));
                    return Task.CompletedTask;
                };
                Assert.True(await subscriber.ConnectForSignalAsync("EventsHub", null, null));
                try
                {
                    var moniker = types.Single(x => x.CommonName == "Initiate Scan").Monikers.Single();
                    await client.PublishEventAsync(root, AppKey, moniker, DateTime.UtcNow, new { ScannerName = "Desk2", RequestId = "other", type = "dl" });
                    await client.PublishEventAsync(root, AppKey, moniker, DateTime.UtcNow, new { ScannerName = "Desk1", RequestId = "mine", type = "dl" });

                    // Requests are handled one at a time, in order. Without COM (Mono) the scan of "Desk1" fails and
                    // comes back as the failure event with its requestId; "Desk2" was ignored before the scan.
                    await Eventually(() => { lock (replies) return Task.FromResult(replies.Count > 0); });
                    await Task.Delay(2000);
                }
                finally
                {
                    subscriber.DisconnectFromSignal(TimeSpan.FromSeconds(5));
                }
                var reply = Assert.Single(replies);
                Assert.Equal("lanmerelScanner:2", reply.Item1);
                Assert.Equal("mine", reply.Item2["requestId"].AsString);
                Assert.Equal("Desk1", reply.Item2["scannerName"].AsString);
                Assert.StartsWith("The scanner SDK's objects could not be created", reply.Item2["failureReason"].AsString);
            }
            finally
            {
                Stop(service); // end of input stops the service
            }
            Assert.Equal(0, service.ExitCode);
        }
    }
}
