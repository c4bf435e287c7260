using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Xunit;
using static Lanmerel.Keep.Tests.Shared.KeepServerFixture;

namespace Lanmerel.Keep.Dorvevia.Tests
{
    /// <summary>
    /// The driver's jobs through its own start (EntryPoint.StartListening, what DorveviaService.OnStart runs)
    /// against the running server and the device stand-in (scpd_net).
    /// </summary>
    [Collection(KeepServerFixture.Collection)]
    public partial class DriverServiceTests
    {
        const string Mac = "02:4B:45:45:50:01";
        static readonly object Gate = new object();
        static Task<Started> started;

        class Started
        {
            public bool Listening;
            public Client Client;
            public InstanceInfo Root;
            public ControllerInfo Controller;
            public DorveviaOutputInfo Output;
            public string ReaderId;
        }

        [DllImport("libscpd_net.so")] static extern int scpSimConnect(string mac);
        [DllImport("libscpd_net.so")] static extern int scpSimCommandCount();
        [DllImport("libscpd_net.so")] static extern int scpSimCommand(int index);
        [DllImport("libscpd_net.so")] static extern int scpSimCommandData(int index, byte[] buffer, int size);

        readonly KeepServerFixture server;

        public DriverServiceTests(KeepServerFixture server)
        {
            this.server = server;
            lock (Gate)
                if (started == null) started = Start(server);
        }

        static async Task<Started> Start(KeepServerFixture server)
        {
            var url = server.BaseAddress.TrimEnd('/');
            LocalConfig.InstanceUrl = url;
            LocalConfig.InstanceName = server.RootInstance;
            LocalConfig.Username = server.ServiceAccount;
            LocalConfig.Password = server.Password;
            LocalConfig.MetadataUrl = url + "/latest/meta-data/instance-id";

            var client = new Client(url, null, "DorveviaTests");
            Assert.True((await client.LoginAsync(server.RootInstance, server.ServiceAccount, server.Password)).Item1);
            var root = await client.GetCurrentInstanceAsync();

            var listening = await EntryPoint.StartListening(CancellationToken.None);
            return new Started { Listening = listening, Client = client, Root = root };
        }

        static List<short> Commands() => Enumerable.Range(0, scpSimCommandCount()).Select(i => (short)scpSimCommand(i)).ToList();

        [Fact]
        public async Task Service_logs_in_finds_its_apps_and_configures_the_driver()
        {
            var s = await started;

            Assert.True(s.Listening);
            Assert.Equal(s.Root.Key, MessagePump.Root.Key);
            Assert.Equal("KeepApi", MessagePump.ApiApp.ApiKey);
            Assert.Equal(new short[] { 11, 18, 19, 12 }, Commands().Take(4).ToArray());
            var commandsApp = await Eventually(() => Task.FromResult(MessagePump.CommandsApp), x => x != null);
            Assert.Equal("DorveviaCommands", commandsApp?.ApiKey);
        }

        [Fact]
        public async Task Static_data_upgrades_create_the_service_app_and_its_event_types()
        {
            var s = await started;

            var names = await Eventually(async () =>
            {
                var app = await s.Client.GetAppByApiKeyAsync(s.Root, "DorveviaService");
                return (await s.Client.GetEventTypesAsync(app)).Select(x => x.CommonName).ToList();
            }, x => x.Contains("Communication Controller Connected"));

            Assert.Contains("Access Granted", names);
            Assert.Contains("Communication Controller Connected", names);
        }
    }
}
