using System;
using System.Collections.Generic;
using System.Diagnostics;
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

        // The service only finds its app and event types: an administrator creates them (here the test), with the
        // right for the service account to publish them.
        static async Task<EventTypeInfo> FindOrCreateScannerAppAsync(Client client, InstanceInfo root)
        {
            AppInfo app;
            try { app = await client.GetAppByApiKeyAsync(root, AppKey); }
            catch (FailedOutcomeException) { app = await client.AddAppAsync(root, new AppInfo { CommonName = AppKey, ApiKey = AppKey }); }
            var types = (await client.GetEventTypesAsync(app)).ToList();
            foreach (var moniker in new[] { new MonikerItem { Namespace = "LanmerelScanner", Nickname = "Initiate Scan" },
                         new MonikerItem { Namespace = "LanmerelScannerEvents", Nickname = "lanmerelScanner:1" },
                         new MonikerItem { Namespace = "LanmerelScannerEvents", Nickname = "lanmerelScanner:2" } })
                if (types.All(x => x.CommonName != moniker.Nickname))
                    types.Add(await client.AddEventTypeToAppAsync(app, new EventTypeInfo { CommonName = moniker.Nickname, Monikers = new[] { moniker } }));
            var me = await client.GetCurrentUserAsync();
            await client.AddOperationRightsAsync(root, AppKey, me.Key,
                new OperationRightInfo { CommonName = "scanner", System = "*", Actions = new[] { "*" }, GrantType = GrantTypes.Grant, Enabled = true });
            return types.Single(x => x.CommonName == "Initiate Scan");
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
            var client = new Client(server.BaseAddress);
            Assert.True((await client.LoginAsync(server.RootInstance, server.ServiceAccount, server.Password)).Item1);
            var root = await client.GetCurrentInstanceAsync();
            var initiateScan = await FindOrCreateScannerAppAsync(client, root);

            var folder = CopyService();
            var output = new StringBuilder();
            var started = new TaskCompletionSource<bool>();
            var info = new ProcessStartInfo("mono", $"Lanmerel.Keep.Scanner.Service.exe -url {server.BaseAddress.TrimEnd('/')} -iName {server.RootInstance} -n {server.ServiceAccount} -p {server.Password} -scannerName Desk1")
            {
                WorkingDirectory = folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            var service = Process.Start(info);
            DataReceivedEventHandler collect = (s, e) =>
            {
                if (e.Data == null) return;
                lock (output) output.AppendLine(e.Data);
                if (e.Data.Contains("LanmerelScanner started.")) started.TrySetResult(true);
            };
            service.OutputDataReceived += collect;
            service.ErrorDataReceived += collect;
            service.BeginOutputReadLine();
            service.BeginErrorReadLine();
            try
            {
                Assert.Same(started.Task, await Task.WhenAny(started.Task, Task.Delay(TimeSpan.FromSeconds(60))));
                await Task.Delay(TimeSpan.FromSeconds(2)); // the hub connection is made by StartAsync itself; let it settle

                // The replies come back on the events hub, which carries the event's data.
                var replyTypes = (await client.GetEventTypesAsync(await client.GetAppByApiKeyAsync(root, AppKey))).Where(x => x.CommonName.StartsWith("lanmerelScanner:")).ToDictionary(x => x.Key, x => x.CommonName);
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
                    var moniker = initiateScan.Monikers.Single();
                    await client.PublishEventAsync(root, AppKey, moniker, DateTime.UtcNow, new { ScannerName = "Desk2", RequestId = "other", type = "dl" });
                    await client.PublishEventAsync(root, AppKey, moniker, DateTime.UtcNow, new { ScannerName = "Desk1", RequestId = "mine", type = "dl" });

                    // Requests are handled one at a time, in order. Without COM (Mono) the scan of "Desk1" fails and
                    // comes back as the failure event with its requestId; "Desk2" was ignored before the scan.
                    var until = DateTime.UtcNow.AddSeconds(60);
                    while (replies.Count == 0 && DateTime.UtcNow < until)
                        await Task.Delay(250);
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
                Assert.False(string.IsNullOrEmpty(reply.Item2["failureReason"].AsString), "service output:\n" + output);
            }
            finally
            {
                service.StandardInput.Close(); // end of input stops the service
                if (!service.WaitForExit(20000)) service.Kill();
            }
            Assert.Equal(0, service.ExitCode);
        }
    }
}
