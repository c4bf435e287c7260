using System;
using System.Collections.Generic;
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
        const string LateMac = "02:4B:45:45:50:03";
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
            // A reader on that downstream, written as the server stores one (the server adds readers only under a licence refused here).
            var reader = new Domain.DorveviaReader { Id = ObjectId.GenerateNewId(), CommonName = "Door 1", InFolderId = rootId, ParentFolderIds = new[] { rootId },
                ObjectLinks = new System.Collections.Generic.List<Domain.ObjectLink> { new Domain.ObjectLink { CommonName = downstream.CommonName, LinkedObjectId = ObjectId.Parse(downstream.Key), Relation = "Downstream" },
                    new Domain.ObjectLink { CommonName = controller.CommonName, LinkedObjectId = controller.Id, Relation = "Controller" } } };
            reader.SetInstanceScope(new Domain.ObjectLink { CommonName = s.Root.CommonName, LinkedObjectId = rootId, Relation = "InstanceScope" },
                new Domain.ObjectLink { CommonName = s.Root.CommonName, LinkedObjectId = rootId, Relation = "InInstance" });
            await objects.InsertOneAsync(reader);
            s.ReaderId = reader.Id.ToString();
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
        public async Task Controller_added_through_the_client_is_rebooted_and_configured_and_gets_its_database_when_it_comes_back()
        {
            var s = await Connected();
            await Eventually(() => Task.FromResult(Commands()), x => x.Contains(303));
            // Added as the client's controller screen adds one: no LastUpdatedOn, so the driver reboots it (301).
            var added = await s.Client.AddControllerAsync(s.Root, new Ep1502Info { CommonName = "Added EP1502", MacAddress = AddedMac, TimeZone = "" });
            // The access level's reader is on this controller, written as the server stores one (the server adds readers only under a licence refused here).
            var rootId = ObjectId.Parse(s.Root.Key);
            var reader = new Domain.DorveviaReader { Id = ObjectId.GenerateNewId(), CommonName = "Door", InFolderId = rootId, ParentFolderIds = new[] { rootId },
                ObjectLinks = new System.Collections.Generic.List<Domain.ObjectLink> { new Domain.ObjectLink { CommonName = added.CommonName, LinkedObjectId = ObjectId.Parse(added.Key), Relation = "Controller" } } };
            reader.SetInstanceScope(new Domain.ObjectLink { CommonName = s.Root.CommonName, LinkedObjectId = rootId, Relation = "InstanceScope" },
                new Domain.ObjectLink { CommonName = s.Root.CommonName, LinkedObjectId = rootId, Relation = "InInstance" });
            var objects = new MongoClient(server.ConnectionString).GetDatabase(server.DatabaseName).GetCollection<Domain.KeepObject>("KeepObjects");
            await objects.InsertOneAsync(reader);
            await objects.UpdateOneAsync(x => x.Id == ObjectId.Parse(added.Key), Builders<Domain.KeepObject>.Update.Push(x => x.ObjectLinks, new Domain.ObjectLink { CommonName = "Door", LinkedObjectId = reader.Id, Relation = "Peripheral" }));
            // Before it connects, the folder holds an output (the first controller's), and an access level on its reader with a card.
            var schedule = await s.Client.AddScheduleAsync(s.Root, new ScheduleInfo { CommonName = "Always", IsAlways = true });
            var accessLevel = await s.Client.AddAccessLevelAsync(s.Root, new AccessLevelInfo { CommonName = "Staff", AccessLevelEntries = new[] { new AccessLevelEntryItem { ReaderId = reader.Id.ToString(), ScheduleId = schedule.Key } } });
            var person = await s.Client.AddPersonAsync(s.Root, new PersonInfo { CommonName = "Staff Member", GivenName = "Staff", Surname = "Member" });
            await s.Client.SetAccessLevelForPersonAsync(person, accessLevel);
            var card = await s.Client.AddCardAssignmentAsync(person, new CardAssignmentInfo
            {
                EncodedCardNumber = 3601, DisplayCardNumber = "3601", ActiveOn = DateTime.UtcNow.AddDays(-1), ExpiresOn = DateTime.UtcNow.AddYears(1)
            });
            var before = scpSimCommandCount();
            var scp = scpSimConnect(AddedMac);

            // The commands to this controller (scp_number is each payload's first short), with their payloads.
            var commands = await Eventually(() => Task.FromResult(Enumerable.Range(before, scpSimCommandCount() - before)
                .Select(i => { var payload = new byte[24]; scpSimCommandData(i, payload, payload.Length); return (command: (short)scpSimCommand(i), payload); })
                .Where(x => BitConverter.ToInt16(x.payload, 0) == scp).ToList()), x => x.Any(c => c.command == 303), 60);
            // Up to the transaction log index: the controller's record written back after it comes as a change that sets the time again.
            commands = commands.Take(commands.FindIndex(c => c.command == 303) + 1).ToList();

            // After the reboot the controller connects again and gets its device specification, its elevator
            // and card database specifications, the time and the transaction log index.
            Assert.Equal(new short[] { 1107, 301, 1107, 501, 1105, 302, 303 }, commands.Select(c => c.command).Where(x => new short[] { 1107, 301, 501, 1105, 302, 303 }.Contains(x)).ToArray());
            // Between the time and the transaction log index comes its full queue, from the demand poll mode to the card
            // database save, with the access level and the card (8304, CC_ADBC_I64DTIC32A255FF: card_number at 12).
            var queue = commands.SkipWhile(c => c.command != 302).TakeWhile(c => c.command != 303).ToList();
            Assert.Equal(new short[] { 214, 116, 8304, 211 }, queue.Select(c => c.command).Where(x => new short[] { 214, 116, 8304, 211 }.Contains(x)).Distinct().ToArray());
            Assert.Equal(new[] { card.EncodedCardNumber }, queue.Where(c => c.command == 8304).Select(c => BitConverter.ToInt64(c.payload, 12)).ToArray());
        }

        [Fact]
        public async Task Changes_waiting_over_two_pages_at_start_reach_the_controller_oldest_first()
        {
            var s = await Connected();
            await Eventually(() => Task.FromResult(Commands()), x => x.Contains(303));
            var late = await s.Client.AddControllerAsync(s.Root, new Ep1502Info { CommonName = "Late EP1502", MacAddress = LateMac, TimeZone = "" });
            await s.Client.SetLastUpdatedOnForControllerAsync(late, DateTime.UtcNow.AddSeconds(-2));
            // While it is away a schedule is added as Always, 1000 other changes follow (copies of that change
            // without its data, written as the server stores events), then the schedule is set to daily hours.
            var schedule = await s.Client.AddScheduleAsync(s.Root, new ScheduleInfo { CommonName = "Late shift", IsAlways = true });
            var events = new MongoClient(server.ConnectionString).GetDatabase(server.DatabaseName).GetCollection<BsonDocument>("Events");
            var ofSchedule = Builders<BsonDocument>.Filter.Eq("ObjectLinks.LinkedObjectId", ObjectId.Parse(schedule.Key));
            var added = await events.Find(ofSchedule).SingleAsync();
            added.Remove("EventData");
            added["OccurredOn"]["Date"] = added["OccurredOn"]["Date"].ToUniversalTime().AddMilliseconds(1);
            await events.InsertManyAsync(Enumerable.Range(0, 1000).Select(i => added.DeepClone().AsBsonDocument.Set("_id", ObjectId.GenerateNewId())));
            schedule.IsAlways = false;
            await s.Client.UpdateScheduleAsync(schedule);
            var newest = (await events.Find(ofSchedule).Sort(Builders<BsonDocument>.Sort.Descending("OccurredOn.Date")).FirstAsync())["OccurredOn"]["Date"].ToUniversalTime();
            var before = scpSimCommandCount();
            var scp = scpSimConnect(LateMac);

            // The schedule's time zone commands 1103 (CC_SCP_TZ: scp_number, number at 8, mode at 12: 1 Always, 2 daily), oldest change first.
            var modes = await Eventually(() => Task.FromResult(Enumerable.Range(before, scpSimCommandCount() - before).Where(i => scpSimCommand(i) == 1103).Select(i =>
            {
                var payload = new byte[16];
                scpSimCommandData(i, payload, payload.Length);
                return (scp: (int)BitConverter.ToInt16(payload, 0), number: (int)BitConverter.ToInt16(payload, 8), mode: BitConverter.ToInt32(payload, 12));
            }).Where(x => x.scp == scp && x.number == schedule.Index).Select(x => x.mode).ToList()), x => x.Count == 2, 60);
            Assert.Equal(new[] { 1, 2 }, modes);
            var controller = await Eventually(() => s.Client.GetControllerByMacAddressAsync(s.Root, LateMac), x => x.LastUpdatedOn?.ToUniversalTime() == newest, 30);
            Assert.Equal(newest, controller.LastUpdatedOn?.ToUniversalTime());
        }

        [Fact]
        public async Task Access_level_given_to_a_person_sends_the_persons_card_again_with_the_level_and_taken_away_deletes_it()
        {
            var s = await Connected();
            await Eventually(() => Task.FromResult(Commands()), x => x.Contains(303));
            var schedule = await s.Client.AddScheduleAsync(s.Root, new ScheduleInfo { CommonName = "Always", IsAlways = true });
            var accessLevel = await s.Client.AddAccessLevelAsync(s.Root, new AccessLevelInfo { CommonName = "Door 1", AccessLevelEntries = new[] { new AccessLevelEntryItem { ReaderId = s.ReaderId, ScheduleId = schedule.Key } } });
            var person = await s.Client.AddPersonAsync(s.Root, new PersonInfo { CommonName = "New Starter", GivenName = "New", Surname = "Starter" });
            var before = scpSimCommandCount();
            var card = await s.Client.AddCardAssignmentAsync(person, new CardAssignmentInfo
            {
                EncodedCardNumber = 4601, DisplayCardNumber = "4601", ActiveOn = DateTime.UtcNow.AddDays(-1), ExpiresOn = DateTime.UtcNow.AddYears(1)
            });
            // Without a level the card is deleted (3305) before the level is given.
            await Eventually(() => Task.FromResult(Commands().Skip(before).ToList()), x => x.Contains(3305), 30);
            before = scpSimCommandCount();

            await s.Client.SetAccessLevelForPersonAsync(person, accessLevel);

            var sent = await CardsSentAsync(before);

            Assert.Equal(new[] { (card: card.EncodedCardNumber, level: accessLevel.Index) }, sent);

            // Taken away again, the card that no level grants on the controller any more is deleted from it.
            before = scpSimCommandCount();
            await s.Client.RemoveAccessLevelFromPersonAsync(person, accessLevel);
            Assert.Contains((short)3305, await Eventually(() => Task.FromResult(Commands().Skip(before).ToList()), x => x.Contains(3305), 30));
        }

        [Fact]
        public async Task Access_level_given_a_reader_of_the_controller_sends_its_holders_card_with_the_level()
        {
            var s = await Connected();
            await Eventually(() => Task.FromResult(Commands()), x => x.Contains(303));
            var schedule = await s.Client.AddScheduleAsync(s.Root, new ScheduleInfo { CommonName = "Always", IsAlways = true });
            var accessLevel = await s.Client.AddAccessLevelAsync(s.Root, new AccessLevelInfo { CommonName = "Door C", AccessLevelEntries = new AccessLevelEntryItem[0] });
            var person = await s.Client.AddPersonAsync(s.Root, new PersonInfo { CommonName = "Door C Holder", GivenName = "Door C", Surname = "Holder" });
            await s.Client.SetAccessLevelForPersonAsync(person, accessLevel);
            var before = scpSimCommandCount();
            var card = await s.Client.AddCardAssignmentAsync(person, new CardAssignmentInfo
            {
                EncodedCardNumber = 4602, DisplayCardNumber = "4602", ActiveOn = DateTime.UtcNow.AddDays(-1), ExpiresOn = DateTime.UtcNow.AddYears(1)
            });
            // No level on the controller's readers grants the card, so it is deleted (3305).
            await Eventually(() => Task.FromResult(Commands().Skip(before).ToList()), x => x.Contains(3305), 30);
            before = scpSimCommandCount();

            accessLevel.AccessLevelEntries = new[] { new AccessLevelEntryItem { ReaderId = s.ReaderId, ScheduleId = schedule.Key } };
            await s.Client.UpdateAccessLevelAsync(accessLevel);

            // The holder's card comes with the level.
            var sent = await CardsSentAsync(before);

            Assert.Equal(new[] { (card: card.EncodedCardNumber, level: accessLevel.Index) }, sent);
        }

        [Fact]
        public async Task Repository_keeps_the_controllers_local_areas_when_their_fetch_comes_last()
        {
            var s = await started;
            var controller = await s.Client.AddControllerAsync(s.Root, new Ep1502Info { CommonName = "Areas EP1502", MacAddress = "02:4B:45:45:50:04", TimeZone = "" });
            var area = await s.Client.AddLocalAreaToControllerAsync(controller, new LocalAreaInfo { CommonName = "Lobby" });
            // A machine of that controller that sends nothing to the device (disconnected), whose local area fetch answers after the others.
            var machine = Machine.Create();
            machine.ControllerModel = (DorveviaControllerInfo)controller;
            machine.AssignedToClient = s.Root;
            machine.IsDisconnected = true;
            var settings = MessagePump.WebClient.FlurlClient.Settings;
            var before = settings.BeforeCallAsync;
            settings.BeforeCallAsync = async call =>
            {
                if (call.Request.RequestUri.AbsolutePath.Contains(controller.Key) && call.Request.RequestUri.AbsolutePath.EndsWith("/localareas")) await Task.Delay(2000);
            };
            try
            {
                await machine.InitializeRepository();
            }
            finally
            {
                settings.BeforeCallAsync = before;
            }

            Assert.Equal(new[] { area.Key }, machine.LocalAreas.Select(x => x.Key));
        }

        // The card commands 8304 (CC_ADBC_I64DTIC32A255FF: card_number at 12, the first access level at 40) sent since before, once there are some.
        static Task<List<(long card, int level)>> CardsSentAsync(int before) => Eventually(() => Task.FromResult(Enumerable.Range(before, scpSimCommandCount() - before).Where(i => scpSimCommand(i) == 8304).Select(i =>
        {
            var payload = new byte[48];
            scpSimCommandData(i, payload, payload.Length);
            return (card: BitConverter.ToInt64(payload, 12), level: (int)BitConverter.ToInt16(payload, 40));
        }).ToList()), x => x.Any(), 30);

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
