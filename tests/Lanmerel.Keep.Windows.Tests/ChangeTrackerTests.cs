using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows;
using Xunit;

namespace Lanmerel.Keep.Windows.Tests
{
    /// <summary>
    /// The editors' change tracking against what their saves read. DocumentViewModel's own handler is read from the built
    /// client as metadata; editors whose images the DevExpress stand-in can skip are opened as the report screens are.
    /// </summary>
    [Collection(KeepServerFixture.Collection)]
    public class ChangeTrackerTests
    {
        readonly KeepServerFixture _server;

        public ChangeTrackerTests(KeepServerFixture server) => _server = server;

        [Fact]
        public void A_row_added_to_a_tracked_list_is_recorded_as_the_change_every_save_reads_as_added()
        {
            var client = AssemblyDefinition.ReadAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lanmerel.Keep.Windows.exe"));
            var handler = client.MainModule.GetType("Lanmerel.Keep.Windows.DocumentViewModel`1").Methods.Single(x => x.Name == "CollectionChanged");
            // The first ChangeType the handler sets is the one of an added row (NotifyCollectionChangedAction.Add).
            var set = handler.Body.Instructions.First(x => (x.Operand as MethodReference)?.Name == "set_ChangeType");
            var recorded = (ChangeType)(set.Previous.OpCode.Code - Code.Ldc_I4_0);

            Assert.All(new[] { ChangeType.Add, ChangeType.New, ChangeType.Create, ChangeType.Insert }, x => Assert.Equal(x, recorded));
        }

        [Fact]
        public async Task A_save_that_fails_partway_keeps_only_the_changes_it_did_not_send()
        {
            var (client, root) = await _server.LoginAsync();
            ReportLogicTests.OpenScreens(client);
            var person = await client.AddPersonAsync(root, new PersonInfo { CommonName = "Lee, Sam", GivenName = "Sam", Surname = "Lee" });
            var editor = await AreaAssignmentViewModel.Create(root, await client.AddAreaAssignmentInfoAsync(root, new AreaAssignmentInfo { CommonName = "Lobby" }));
            // Two people added to the assignment; the second was never stored, so linking it fails.
            foreach (var added in new[] { person, new PersonInfo { CommonName = "Unsaved" } })
                editor.ChangeTrackers.Add(new DocumentViewModel<AreaAssignmentInfo>.ChangeTracker { KeepObject = new AssociationViewModel(added, true), ChangeType = ChangeType.Add });

            await Record.ExceptionAsync(editor.Saving); // its error box doesn't run here

            Assert.Equal(new[] { "Unsaved" }, editor.ChangeTrackers.Select(x => ((AssociationViewModel)x.KeepObject).CommonName));
        }

        [Fact]
        public async Task A_save_refused_for_a_missing_name_keeps_the_ldap_agents_edits_unsaved()
        {
            ReportLogicTests.OpenScreens((await _server.LoginAsync()).Item1);
            var agent = await LdapQueryListViewModel.Create(new FolderInfo(), new LdapAgentInfo());
            agent.IsDirty = true; // as an edit that clears the display name

            await agent.Saving();

            Assert.True(agent.IsDirty);
        }

        [Fact]
        public void A_preferred_car_picked_from_the_list_is_saved_as_that_cars_bit()
        {
            var setting = new ThyssenKruppSettingViewModel(new ThyssenKruppElevatorUserSettingsInfo()) { SetCars = new System.Collections.Generic.List<object> { 3 } };

            Assert.Equal(4, ((ThyssenKruppElevatorUserSettingsInfo)setting.Item).CarPreference); // car 3 alone, not cars 1 and 2
        }

        [Fact]
        public void A_batch_row_with_two_card_numbers_written_to_csv_and_read_back_keeps_the_columns_after_them()
        {
            var text = new StringWriter();
            using (var csv = new CsvHelper.CsvWriter(text, System.Globalization.CultureInfo.InvariantCulture))
            {
                csv.Configuration.RegisterClassMap<BatchPeopleItemViewModelMap>();
                csv.WriteRecords(new[] { new BatchPeopleItemViewModel { FirstName = "Ann", LastName = "Smith", CardNumbers = new System.Collections.Generic.List<object> { "123", "456" }, ManagerLevel = "2", HomeEmail = "ann@home.com" } });
            }

            using (var csv = new CsvHelper.CsvReader(new StringReader(text.ToString()), System.Globalization.CultureInfo.InvariantCulture))
            {
                csv.Configuration.RegisterClassMap<BatchPeopleItemViewModelMap>();
                var read = csv.GetRecords<BatchPeopleItemViewModel>().Single();

                Assert.Equal(new object[] { "123", "456" }, read.CardNumbers);
                Assert.Equal("2", read.ManagerLevel);
                Assert.Equal("ann@home.com", read.HomeEmail);
            }
        }

        [Fact]
        public async Task Photos_added_to_a_badge_type_are_named_after_their_category_and_numbered()
        {
            ReportLogicTests.OpenScreens((await _server.LoginAsync()).Item1);
            var badgeType = await BadgeTypeViewModel.Create(new FolderInfo(), null);
            badgeType.IdPhoto = new byte[0]; // as a loaded photo; the placeholder is a WPF resource

            badgeType.AddIdentification("Photo");
            badgeType.AddIdentification("Photo");

            Assert.Equal(new[] { "Photo 1", "Photo 2" }, badgeType.BadgeTypeFields.Select(x => x.CommonName));
        }

        [Fact]
        public async Task An_exchange_saved_with_an_edited_mac_address_keeps_it()
        {
            var (client, root) = await _server.LoginAsync();
            ReportLogicTests.OpenScreens(client);
            var stored = await client.AddGenericAsync(root, new global::Keep.Zenitel.Model.ZenitelNodeInfo { CommonName = "Exchange", MacAddress = "00:11:22:33:44:55" });
            var editor = await ZenitelExchangeViewModel.Create(root, stored);
            editor.MacAddress = "00:11:22:33:44:66";

            await editor.Saving();

            var saved = (await client.GetByIdsAsync(stored.Key)).OfType<GenericInfo>().Single();
            Assert.Equal("00:11:22:33:44:66", new global::Keep.Zenitel.Model.ZenitelNodeInfo { Values = saved.Values }.MacAddress);
        }

        [Fact]
        public async Task A_person_swapped_out_of_an_engage_readers_access_row_loses_that_readers_access()
        {
            var (client, root) = await _server.LoginAsync();
            ReportLogicTests.OpenScreens(client);
            var first = await client.AddPersonAsync(root, new PersonInfo { CommonName = "Ray, Kim", GivenName = "Kim", Surname = "Ray" });
            var second = await client.AddPersonAsync(root, new PersonInfo { CommonName = "Fox, Ada", GivenName = "Ada", Surname = "Fox" });
            var reader = await client.AddEngageReaderAsync(root, new EngageReaderInfo { CommonName = "Side door" });
            await client.AssignConnectedObjectAsync(reader, first, "Person", false, new AccessMetadata { Schedules = new[] { 0 } });
            // Made as Create makes it, less its caption image (a pack URI, which Mono doesn't know).
            var editor = (EngageReaderViewModel)Activator.CreateInstance(DevExpress.Mvvm.POCO.ViewModelSource.GetPOCOType(typeof(EngageReaderViewModel)), reader);
            editor.Folder = root;
            await editor.Loaded();
            editor.AssignedAccesses.Single().PersonKey = second.Key; // as the row's person picker does

            await editor.Saving();

            Assert.Equal(new[] { second.Key }, (await client.GetConnectedObjectsAsync(reader, "Person")).Select(x => x.Key));
        }

        [Fact]
        public async Task An_ip_bridge_saved_with_a_second_controller_schedule_keeps_its_own_schedules()
        {
            var (client, root) = await _server.LoginAsync();
            ReportLogicTests.OpenScreens(client);
            // The server here has no Isonas driver and hands the controller back as a plain one; the editor is given it as the type it was added as.
            var stored = await client.AddControllerAsync(root, new IsonasIPBridge2Info { CommonName = "Bridge", MacAddress = "00:11:22:33:44:77;1", TimeZone = "" });
            var schedule = await client.AddScheduleAsync(root, new ScheduleInfo { CommonName = "Always", IsAlways = true });
            var item = Newtonsoft.Json.JsonConvert.DeserializeObject<IsonasIPBridge2Info>(Newtonsoft.Json.JsonConvert.SerializeObject(stored));
            // Opened as IPBridgeControllerViewModel.Create(root, item) does, less its caption icon, a WPF image Mono can't make.
            var editor = DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new IPBridgeControllerViewModel(item) { Folder = root });
            editor.CommonName2 = "Bridge 2"; // the second controller's tab, which an opened controller has no stored object for
            editor.AutoUnlock2 = schedule;
            editor.BadgeUnlock = schedule;
            editor.IsDirty = true;

            await editor.Saving();

            var saved = (await client.GetByIdsAsync(stored.Key)).Single();
            Assert.Contains(saved.ObjectLinks, x => x.Relation == "BadgeUnlock" && x.LinkedObjectKey == schedule.Key);
        }
    }
}
