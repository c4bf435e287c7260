using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorvevia.ScpdNet.Wrapper;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Xunit;

namespace Lanmerel.Keep.Dorvevia.Tests
{
    public class CommandBuildingTests
    {
        static DorveviaReaderInfo Reader() => new DorveviaReaderInfo
        {
            Key = "reader1", CommonName = "Front Door", ControllerIndex = 4, SioNumber = 1, SioIndex = 0,
            NormalGrantAccessTime = 5, ExtendedGrantAccessTime = 10, DoorHeldTime = 30,
            DorveviaReaderAccessMethod = DorveviaReaderAccessMethods.Online
        };

        [Fact]
        public async Task Reader_record_names_its_door_contact_and_strike_then_sets_the_mode()
        {
            var machine = Machine.Create();
            var dc = new DorveviaInputInfo { Key = "dc", SioNumber = 1, SioIndex = 2 };
            var strike = new DorveviaOutputInfo { Key = "strike", SioNumber = 1, SioIndex = 3 };

            Assert.True(await machine.ACR115(Reader(), dc, null, strike, true, null, true));

            var queued = Machine.Queued(machine, 2);
            Assert.Equal(new short[] { 115, 308 }, queued.Select(x => x.Command).ToArray());
            var acr = Assert.IsType<CC_ACR>(queued[0].CommandData);
            Assert.Equal(4, acr.acr_number);
            Assert.Equal((1, 0), (acr.rdr_sio, acr.rdr_number));
            Assert.Equal((1, 2), (acr.door_sio, acr.door_number));
            Assert.Equal((1, 3), (acr.strk_sio, acr.strk_number));
            Assert.Equal((-1, -1), (acr.rex0_sio, acr.rex0_number));
            Assert.Equal(10, Assert.IsType<CC_ACRMODE>(queued[1].CommandData).acr_mode);
        }

        [Fact]
        public async Task Reader_of_a_door_contact_area_is_sent_again_with_that_area()
        {
            var machine = Machine.Create();
            var reader = Reader();
            machine.LocalAreas.Add(new LocalAreaInfo
            {
                Key = "area3", Index = 3,
                ObjectLinks = new[] { new ObjectLinkItem { Relation = "Reader", LinkedObjectKey = reader.Key, MetaDataBson = new BsonDocument("Direction", (int)LocalAreaReaderDirections.TransitDc).ToBson() } }
            });

            await machine.ACR115(reader, null, null, null, false, null, true);

            var queued = Machine.Queued(machine, 3);
            Assert.Equal(new short[] { 115, 308, 115 }, queued.Select(x => x.Command).ToArray());
            Assert.Equal(8, ((CC_ACRMODE)queued[1].CommandData).acr_mode);
            Assert.Equal(3, ((CC_ACR)queued[2].CommandData).apb_to);
        }

        [Fact]
        public async Task Unlock_and_lock_down_of_a_reader_are_panel_modes()
        {
            var machine = Machine.Create();

            await machine.ACRMode308(Reader(), DorveviaReaderAccessMethods.Unlocked, null, true);
            await machine.ACRMode308(Reader(), DorveviaReaderAccessMethods.LockedSecure, null, true);

            var modes = Machine.Queued(machine, 2).Select(x => ((CC_ACRMODE)x.CommandData).acr_mode).ToArray();
            Assert.Equal(new[] { 2, 4 }, modes);
        }

        [Fact]
        public async Task Web_services_login_for_the_database_is_built_into_the_database()
        {
            var machine = Machine.Create();

            Assert.True(await machine.WebServicesLogin2250(0, "admin", "secret", 2, isForDb: true));

            var entry = Assert.Single(Machine.Queued(machine, 1));
            Assert.Equal(2250, entry.Command);
            Assert.Equal("admin", new string(Assert.IsType<CC_SCP_LOGIN>(entry.CommandData).sPSIA.cName).TrimEnd('\0'));
        }

        static CardAccessItem Card(params string[] accessLevels) => new CardAccessItem
        {
            CardAssignment = new CardAssignmentInfo
            {
                EncodedCardNumber = 123456, DisplayCardNumber = "123456", PinCode = "4321", PinExempt = true,
                ActiveOn = new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), ExpiresOn = new DateTime(2090, 1, 1, 0, 0, 0, DateTimeKind.Utc)
            },
            AccessLevels = accessLevels
        };

        static readonly AccessLevelInfo[] Levels = { new AccessLevelInfo { Key = "al2", Index = 2 }, new AccessLevelInfo { Key = "al5", Index = 5 } };

        [Fact]
        public async Task Card_carries_its_levels_on_this_controller_its_flags_and_times()
        {
            var machine = Machine.Create();

            await machine.AddModCard7304(Card("al2", "elsewhere"), Levels, isModification: true, isForDbPush: true);

            var entry = Assert.Single(Machine.Queued(machine, 1));
            var card = Assert.IsType<CC_ADBC_I64DTIC32A255FF>(entry.CommandData);
            Assert.Equal(123456, card.card_number);
            Assert.Equal(0x0001 + 0x0010 + 0x0020, card.flags);
            Assert.Equal(new short[] { 2, 0 }, card.alvl.Take(2).ToArray());
            Assert.Equal("4321", new string(card.pin).TrimEnd('\0'));
            Assert.Equal(86400, card.act_time);
            Assert.Equal(2085978495, card.dact_time);
            Assert.Equal(255, card.use_count);
        }

        [Fact]
        public async Task Card_without_a_level_on_this_controller_is_deleted()
        {
            var machine = Machine.Create();

            await machine.AddModCard7304(Card("elsewhere"), Levels, isForDbPush: true);

            var entry = Assert.Single(Machine.Queued(machine, 1));
            Assert.Equal(3305, entry.Command);
        }
    }
}
