using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Xunit;

namespace Lanmerel.Keep.Tests
{
    /// <summary>
    /// Edits, deletes and links: what the server keeps, drops and links.
    /// </summary>
    public class EditDeleteLinkTests : ServerTestBase
    {
        public EditDeleteLinkTests(KeepServerFixture server) : base(server) { }

        static async Task<HttpStatusCode> StatusOf(Func<Task> call)
        {
            try { await call(); return HttpStatusCode.OK; }
            catch (FailedOutcomeException ex) { return ex.HttpStatus ?? 0; }
            catch (FlurlHttpException ex) { return ex.Call.HttpStatus ?? 0; }
        }

        [Fact]
        public async Task Deleted_objects_are_no_longer_listed_or_read()
        {
            var person = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = Unique("Gone "), GivenName = "Gone", Surname = "Person" });
            var building = await Client.AddBuildingAsync(Root, new BuildingInfo { CommonName = Unique("Hall ") });

            await Client.DeletePersonAsync(person);
            await Client.DeleteBuildingAsync(building);

            Assert.DoesNotContain(await Client.GetPeopleAsync(Root), x => x.Key == person.Key);
            Assert.DoesNotContain(await Client.GetBuildingsAsync(Root), x => x.Key == building.Key);
            Assert.Equal(HttpStatusCode.NotFound, await StatusOf(() => Client.GetByHrefAsync<PersonInfo>(person.Href)));
            // A second delete finds nothing to delete.
            Assert.Equal(HttpStatusCode.BadRequest, await StatusOf(() => Client.DeletePersonAsync(person)));
        }

        [Fact]
        public async Task Edited_objects_keep_their_place_in_the_lists()
        {
            var schedule = await Client.AddScheduleAsync(Root, new ScheduleInfo { CommonName = Unique("Days ") });
            var holiday = await Client.AddHolidayAsync(Root, new HolidayInfo { CommonName = Unique("Feast ") });
            var level = await Client.AddAccessLevelAsync(Root, new AccessLevelInfo { CommonName = Unique("Level ") });

            schedule.CommonName += " edited";
            holiday.CommonName += " edited";
            level.CommonName += " edited";
            await Client.UpdateScheduleAsync(schedule);
            await Client.UpdateHolidayAsync(holiday);
            await Client.UpdateAccessLevelAsync(level);

            Assert.Contains(await Client.GetSchedulesAsync(Root), x => x.CommonName == schedule.CommonName);
            Assert.Contains(await Client.GetHolidaysAsync(Root), x => x.CommonName == holiday.CommonName);
            Assert.Contains(await Client.GetAccessLevelsAsync(Root), x => x.CommonName == level.CommonName);
        }

        [Fact]
        public async Task A_sub_instance_and_a_bosch_service_are_added_where_no_licence_refuses_them()
        {
            var instance = await Client.AddInstanceAsync(Root, new InstanceInfo { CommonName = "Branch", FullyQualifiedDomainName = Unique("branch") + ".keep.local" }, false);
            var bosch = await Client.AddBoschServiceAsync(Root, new BoschServiceInfo { CommonName = Unique("Bosch ") });

            Assert.NotNull(instance.Key);
            Assert.NotNull(bosch.Key);
        }

        [Fact]
        public async Task A_controller_is_added_and_keeps_its_status_downstream_peripherals_and_areas()
        {
            // No licence here: a controller without destination dispatch needs none.
            var controller = await Client.AddControllerAsync(Root, new Ep1502Info { CommonName = Unique("Panel "), MacAddress = Unique("00:11:22:"), TimeZone = "" });
            // Destination dispatch is a licensed feature: refused.
            Assert.Equal(HttpStatusCode.Conflict, await StatusOf(() => Client.AddControllerAsync(Root, new Ep1502Info
            {
                CommonName = Unique("Lift "), MacAddress = Unique("00:11:23:"), TimeZone = "", DestinationDispatchSettings = new OtisDestinationDispatchSettings()
            })));

            await Client.UpdateControllerStatusAsync(controller, new ControllerStatusItem { IsOnline = true });
            Assert.True((await Client.GetByHrefAsync<ControllerInfo>(controller.Href)).Status?.IsOnline);

            var downstream = await Client.AddDownstreamToController(controller, new Ep1502OnBoardInfo { CommonName = "Onboard", SioNumber = 0, PanelAddress = 0, DriverNumber = 0 });
            downstream.CommonName = "Onboard edited";
            await Client.UpdateDownstreamAsync(downstream);
            Assert.Contains(await Client.GetDownstreamForControllerAsync(controller), x => x.CommonName == "Onboard edited");
            Assert.Equal(HttpStatusCode.NotFound, await StatusOf(() => Client.GetByHrefAsync<DownstreamInfo>(downstream.Href.Replace(downstream.Key, ObjectId.GenerateNewId().ToString()))));

            var output = await Client.AddPeripheralToDownStreamAsync(downstream, new DorveviaOutputInfo { CommonName = "Strike", ControllerIndex = 3, SioNumber = 0, SioIndex = 3 });
            var area = await Client.AddLocalAreaToControllerAsync(controller, new LocalAreaInfo { CommonName = "Lobby" });
            Assert.Contains(await Client.GetPeripheralsForControllerAsync(controller), x => x.Key == output.Key);
            Assert.Contains(await Client.GetLocalAreasForControllerAsync(controller), x => x.Key == area.Key);
            // An edited area keeps its links to the controller and the instance.
            area.CommonName = "Lobby edited";
            await Client.UpdateLocalAreaAsync(area);
            var links = (await Client.GetByHrefAsync<LocalAreaInfo>(area.Href)).ObjectLinks;
            Assert.Contains(links, x => x.Relation == "Controller" && x.LinkedObjectKey == controller.Key);
            Assert.Contains(links, x => x.Relation == "InInstance" && x.LinkedObjectKey == Root.Key);
            Assert.Contains(await Client.GetLocalAreasForControllerAsync(controller), x => x.CommonName == "Lobby edited");

            var procedure = await Client.AddProcedureToControllerAsync(controller, new HgProcedureInfo { CommonName = "Proc" });
            procedure.CommonName = "Proc edited";
            await Client.UpdateProcedureAsync(procedure);
            Assert.Contains(await Client.GetProceduresForControllerAsync(controller), x => x.CommonName == "Proc edited");
        }

        [Fact]
        public async Task A_reader_saved_without_auto_unlock_schedules_or_holidays_takes_them_by_slot()
        {
            var reader = await Client.AddEngageReaderAsync(Root, new EngageReaderInfo { CommonName = Unique("Reader ") });
            reader.AutoUnlockSchedules = null;
            reader.ReaderHolidays = new EngageReaderHolidayItem[0];
            await Client.UpdateEngageReaderAsync(reader);

            var updated = await Client.UpdateAutoUnlockScheduleAsync(reader, 3, new AutoUnlockScheduleItem { StartTime = TimeSpan.FromHours(8), DayMask = 62 });

            Assert.Equal(16, updated.AutoUnlockSchedules.Length);
            Assert.Equal(62, updated.AutoUnlockSchedules[3].DayMask);
            // The same for holidays, on a reader saved with none.
            await Client.DeleteEngageReaderHolidayAsync(reader, 3);
            Assert.Equal(32, (await Client.UpdateEngageReaderHolidayAsync(reader, 20, new EngageReaderHolidayItem { StartingDate = DateTime.Today, EndingDate = DateTime.Today })).ReaderHolidays.Length);
        }

        [Fact]
        public async Task A_MAC_address_is_available_until_another_controller_holds_it()
        {
            string Mac() => string.Join(":", Guid.NewGuid().ToByteArray().Take(6).Select(b => b.ToString("X2")));
            var held = Mac();
            var controller = await Client.AddControllerAsync(Root, new Ep1502Info { CommonName = Unique("Panel "), MacAddress = held, TimeZone = "" });
            await Client.AddControllerAsync(Root, new Ep1502Info { CommonName = Unique("Panel "), MacAddress = Mac(), TimeZone = "" });

            // As the client's controller screen asks before it saves.
            Assert.True((await Client.ValidateMacAddress(Mac(), null)).IsAvailable);
            Assert.False((await Client.ValidateMacAddress(held, null)).IsAvailable);
            Assert.True((await Client.ValidateMacAddress(held, controller.Key)).IsAvailable);
        }

        [Fact]
        public async Task The_MAC_check_agrees_with_the_add_for_a_deleted_controller_and_a_downstream()
        {
            string Mac() => string.Join(":", Guid.NewGuid().ToByteArray().Take(6).Select(b => b.ToString("X2")));
            var deleted = await Client.AddControllerAsync(Root, new Ep1502Info { CommonName = Unique("Panel "), MacAddress = Mac(), TimeZone = "" });
            await Client.DeleteControllerAsync(deleted);
            var controller = await Client.AddControllerAsync(Root, new Ep1502Info { CommonName = Unique("Panel "), MacAddress = Mac(), TimeZone = "" });
            var board = new Mr51EInfo { CommonName = "Board", MacAddress = Mac(), SioNumber = 1, PanelAddress = 1, DriverNumber = 1 };
            await Client.AddDownstreamToController(controller, board);

            // The add refuses any stored object holding the address, so the client's check says it is taken.
            foreach (var held in new[] { deleted.MacAddress, board.MacAddress })
            {
                Assert.False((await Client.ValidateMacAddress(held, null)).IsAvailable);
                Assert.Equal(HttpStatusCode.BadRequest, await StatusOf(() => Client.AddControllerAsync(Root, new Ep1502Info { CommonName = Unique("Panel "), MacAddress = held, TimeZone = "" })));
            }
        }

        [Fact]
        public async Task A_card_number_is_assigned_once()
        {
            var number = DateTime.UtcNow.Ticks % 1000000000;
            var card = new CardAssignmentInfo { EncodedCardNumber = number, DisplayCardNumber = number.ToString(), ActiveOn = DateTime.UtcNow.AddDays(-1), ExpiresOn = DateTime.UtcNow.AddYears(1) };
            var first = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = Unique("First "), GivenName = "First", Surname = "Holder" });
            var second = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = Unique("Second "), GivenName = "Second", Surname = "Holder" });

            await Client.AddCardAssignmentAsync(first, card);
            Assert.Equal(HttpStatusCode.Conflict, await StatusOf(() => Client.AddCardAssignmentAsync(second, card)));
            Assert.Equal(first.Key, (await Client.GetPersonByActiveCardAsync(Root, number)).Key);
            // A deleted person's cards hold no number.
            await Client.DeletePersonAsync(first);
            await Client.AddCardAssignmentAsync(second, card);
        }

        [Fact]
        public async Task Checking_an_attendee_in_and_out_sets_the_status_of_its_link()
        {
            var visitor = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = Unique("Vera "), GivenName = "Vera", Surname = "Visitor" });
            var visit = await Client.AddVisitAsync(Root, new VisitInfo { CommonName = Unique("Call "), StartingOn = DateTime.UtcNow, EndingOn = DateTime.UtcNow.AddHours(1) });
            await Client.AddAttendeeToVisitAsync(visit, visitor);

            await Client.SetAttendeeStatusAsync(visit, visitor.Key, AttendeeStatus.CheckedIn);
            await Client.SetAttendeeStatusAsync(visit, visitor.Key, AttendeeStatus.CheckedOut);

            var link = (await Client.GetVisitAsync(visit.Href)).ObjectLinks.Single(x => x.Relation == "Attendee");
            Assert.Equal((int)AttendeeStatus.CheckedOut, BsonSerializer.Deserialize<BsonDocument>(link.MetaDataBson)["Status"].ToInt32());
        }

        [Fact]
        public async Task A_folder_flagged_for_obliteration_is_obliterated()
        {
            var folder = await Client.AddChildFolderAsync(Root, Unique("Old site "));
            var generic = await Client.AddGenericAsync(folder, new GenericInfo { CommonName = "Locker", TypeName = "Locker", Values = "{}" });
            // As the client's FolderViewModel does.
            await Client.SetMetadataAsync(folder, "KeepApiInstance", new { CanObliterate = true });
            var url = Client.BaseAddress.TrimEnd('/') + folder.Href;
            var numbers = await (url + "/instanceStatus").WithClient(Client.FlurlClient).GetJsonAsync();

            await (url + "/obliterate").SetQueryParams(new { objectCount = (long)numbers.ObjectCount, eventCount = (long)numbers.EventCount })
                .WithClient(Client.FlurlClient).PostJsonAsync(new { });

            Assert.DoesNotContain(await Client.GetChildFoldersAsync(Root), x => x.Key == folder.Key);
            Assert.Equal(HttpStatusCode.NotFound, await StatusOf(() => Client.GetByHrefAsync<GenericInfo>(generic.Href)));
        }

        [Fact]
        public async Task A_user_accepts_the_eula_and_changes_passwords_and_two_factor()
        {
            var username = Unique("pat");
            var user = await Client.AddUserAsync(Root, new UserInfo { CommonName = "Pat", Username = username });
            // An administrator sets the password of a user with no person.
            await Client.ChangePasswordAsync(user, "FirstPassword1!");

            var person = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = Unique("Pat "), GivenName = "Pat", Surname = "User" });
            await Client.AddAddressAsync(person, new PhoneInfo { Type = "Mobile", Number = "+15550100" });
            await Client.SetUserForPersonAsync(person, user);

            var pat = new Client(Server.BaseAddress);
            Assert.True((await pat.LoginAsync(Server.RootInstance, username, "FirstPassword1!")).Item1);
            await pat.AcceptEulaAsync();
            Assert.True((await pat.GetCurrentUserAsync()).AcceptedEULA);
            // Without rights of its own, the user reaches its own person and instance.
            await pat.ResetPasswordAsync("FirstPassword1!", "SecondPassword2!");
            await pat.EnableTfaAsync("SecondPassword2!");
            await pat.RemoveTfaAsync("SecondPassword2!");
        }

        [Fact]
        public async Task An_ldap_query_keeps_its_person_fields_mapping()
        {
            var query = await Client.AddLdapQueryAsync(Root, new LdapQueryInfo
            {
                CommonName = Unique("Staff "), HostName = "127.0.0.1", Query = "(objectClass=user)",
                PersonFieldsMapping = new Dictionary<string, string> { { "GivenName", "givenName" }, { "Surname", "sn" } }
            });

            var read = await Client.GetByHrefAsync<LdapQueryInfo>(query.Href);

            Assert.Equal("sn", read.PersonFieldsMapping?["Surname"]);
        }

        [Fact]
        public async Task An_ldap_query_keeps_a_usn_changed_past_the_32_bit_range()
        {
            var query = await Client.AddLdapQueryAsync(Root, new LdapQueryInfo { CommonName = Unique("Usn "), HostName = "127.0.0.1", Query = "(objectClass=user)" });

            // Directory servers count usnChanged in 64 bits; the agent puts the bare number.
            await (Client.BaseAddress.TrimEnd('/') + query.Href + "/lastusnchanged").WithClient(Client.FlurlClient).PutJsonAsync(5000000000);

            Assert.Equal<long?>(5000000000, (await Client.GetByHrefAsync<LdapQueryInfo>(query.Href)).LastUsnChanged);
        }

        [Fact]
        public async Task A_moniker_set_again_in_its_namespace_replaces_the_old_one()
        {
            var person = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = Unique("Mo "), GivenName = "Mo", Surname = "Niker" });
            var ns = Unique("tests.badge.");

            await Client.SetMonikerAsync(person, new MonikerItem { Namespace = ns, Nickname = "first" });
            await Client.SetMonikerAsync(person, new MonikerItem { Namespace = ns, Nickname = "second" });

            Assert.Equal(new[] { "second" }, (await Client.GetMonikersAsync(person)).Where(x => x.Namespace == ns).Select(x => x.Nickname));
        }
    }
}
