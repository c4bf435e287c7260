using System;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;
using static Lanmerel.Keep.Tests.Shared.KeepServerFixture;
using Domain = Lanmerel.Keep.DomainModel;

namespace Lanmerel.Keep.Dorvevia.Tests
{
    public partial class DriverServiceTests
    {
        const string AddedMac = "02:4B:45:45:50:02";
        static Task<Started> connected;

        /// <summary>
        /// The controller the device stand-in connects, written as the server stores one, with a blank
        /// database (LastUpdatedOn MinValue) and an output on its onboard downstream.
        /// </summary>
        static async Task<Started> Connect(Started s, KeepServerFixture server)
        {
            await Eventually(() => Task.FromResult(MessagePump.CommandsApp), x => x != null);
            var rootId = ObjectId.Parse(s.Root.Key);
            var controller = new Domain.Ep1502
            {
                Id = ObjectId.GenerateNewId(), CommonName = "Test EP1502", MacAddress = Mac, TimeZone = "",
                InFolderId = rootId, ParentFolderIds = new[] { rootId }, LastUpdatedOn = DateTime.MinValue
            };
            controller.SetInstanceScope(new Domain.ObjectLink { CommonName = s.Root.CommonName, LinkedObjectId = rootId, Relation = "InstanceScope" },
                new Domain.ObjectLink { CommonName = s.Root.CommonName, LinkedObjectId = rootId, Relation = "InInstance" });
            var objects = new MongoClient(server.ConnectionString).GetDatabase(server.DatabaseName).GetCollection<Domain.KeepObject>("KeepObjects");
            await objects.InsertOneAsync(controller);
            s.Controller = await s.Client.GetControllerByMacAddressAsync(s.Root, Mac);
            // The operators' right to send the driver commands, as an administrator grants it.
            await s.Client.AddOperationRightsAsync(s.Root, "DorveviaCommands", ObjectId.Empty.ToString(),
                new OperationRightInfo { CommonName = "All Access for DorveviaCommands", System = "*", Actions = new[] { "*" }, GrantType = GrantTypes.Grant, Enabled = true });
            var downstream = await s.Client.AddDownstreamToController(s.Controller, new Ep1502OnBoardInfo { CommonName = "Onboard", SioNumber = 0, PanelAddress = 0, DriverNumber = 0 });
            s.Output = await s.Client.AddPeripheralToDownStreamAsync(downstream, new DorveviaOutputInfo { CommonName = "Strike 1", ControllerIndex = 3, SioNumber = 0, SioIndex = 3 });
            scpSimConnect(Mac);
            return s;
        }

        Task<Started> Connected()
        {
            lock (Gate)
                return connected ?? (connected = started.ContinueWith(t => Connect(t.Result, server)).Unwrap());
        }

        [Fact]
        public async Task Controller_is_identified_by_its_mac_and_gets_its_configuration()
        {
            await Connected();

            var commands = await Eventually(() => Task.FromResult(Commands()), x => x.Contains(302));

            // Only a controller the server knows by its MAC gets its device specification, then its
            // elevator and card database specifications and the time.
            var configuration = commands.SkipWhile(x => x != 1107).TakeWhile(x => x != 303).Where(x => new short[] { 1107, 501, 1105, 302 }.Contains(x)).ToArray();
            Assert.Equal(new short[] { 1107, 501, 1105, 302 }, configuration);
        }

        [Fact]
        public async Task Controller_added_through_the_client_is_rebooted_and_configured_when_it_comes_back()
        {
            var s = await Connected();
            await Eventually(() => Task.FromResult(Commands()), x => x.Contains(303));
            // Added as the client's controller screen adds one: no LastUpdatedOn, so the driver reboots it (301).
            await s.Client.AddControllerAsync(s.Root, new Ep1502Info { CommonName = "Added EP1502", MacAddress = AddedMac, TimeZone = "" });
            var before = scpSimCommandCount();
            var scp = scpSimConnect(AddedMac);

            // The commands to this controller (scp_number is each payload's first short).
            var commands = await Eventually(() => Task.FromResult(Enumerable.Range(before, scpSimCommandCount() - before)
                .Where(i => { var payload = new byte[2]; scpSimCommandData(i, payload, 2); return BitConverter.ToInt16(payload, 0) == scp; })
                .Select(i => (short)scpSimCommand(i)).ToList()), x => x.Contains(303), 60);

            // After the reboot the controller connects again and gets its device specification, its elevator
            // and card database specifications, the time and the transaction log index.
            Assert.Equal(new short[] { 1107, 301, 1107, 501, 1105, 302, 303 }, commands.Where(x => new short[] { 1107, 301, 501, 1105, 302, 303 }.Contains(x)).ToArray());
        }

        [Fact]
        public async Task Blank_controller_gets_its_database_pushed_and_stored()
        {
            var s = await Connected();

            var commands = await Eventually(() => Task.FromResult(Commands()), x => x.Contains(303));

            // Between the time and the transaction log index comes the pushed database: the onboard
            // downstream's panels, the output and its control point, ending with the card database save.
            var push = commands.SkipWhile(x => x != 302).TakeWhile(x => x != 303).ToList();
            Assert.Equal(new short[] { 109, 111, 114, 211 }, push.Where(x => new short[] { 109, 111, 114, 211 }.Contains(x)).Distinct().ToArray());
        }

        [Fact]
        public async Task Command_output_on_the_commands_feed_reaches_the_controller()
        {
            // An output, not "Unlock Reader": the server adds a reader only under a "HostedReader"
            // licence, which stays refused here (the root instance holds none).
            var s = await Connected();
            await Eventually(() => Task.FromResult(Commands()), x => x.Contains(303));
            var before = scpSimCommandCount();

            await s.Client.PublishEventAsync(s.Root, "DorveviaCommands", new MonikerItem { Namespace = "DorveviaServiceCommands", Nickname = "dorvevia:command-output" },
                DateTime.UtcNow, new { Command = "Activate" }, s.Controller.AsObjectLink("Controller"), s.Output.AsObjectLink("Output"));

            // Control point command 307 (CC_CPCTL: scp_number, cp_number, command), 2 = Activate.
            var sent = await Eventually(() => Task.FromResult(Enumerable.Range(before, scpSimCommandCount() - before).Where(i => scpSimCommand(i) == 307).Select(i =>
            {
                var payload = new byte[16];
                scpSimCommandData(i, payload, payload.Length);
                return (output: (int)BitConverter.ToInt16(payload, 4), command: BitConverter.ToInt32(payload, 8));
            }).ToList()), x => x.Any(), 30);

            // The output's number is the one the server gave it (the next free index), not the one posted.
            Assert.Equal(new[] { (output: s.Output.ControllerIndex, command: 2) }, sent);
        }
    }
}
