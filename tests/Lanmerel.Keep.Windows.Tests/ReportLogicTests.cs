using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using Mono.Cecil;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using Xunit;

namespace Lanmerel.Keep.Windows.Tests
{
    /// <summary>
    /// The client's report logic, called as its report screens call it, against the test server, on people, cards
    /// and access events of the tests' own in the root instance; and reports run from their filter screens, whose
    /// view models load here on WPF's reference assemblies (below).
    /// </summary>
    [Collection(KeepServerFixture.Collection)]
    public class ReportLogicTests : IAsyncLifetime
    {
        const string AppKey = "ReportTests";
        static readonly MonikerItem Granted = new MonikerItem { Namespace = "ReportTests", Nickname = "Access Granted" };

        readonly KeepServerFixture _server;
        Client _client;
        InstanceInfo _root;
        string _granted;

        public ReportLogicTests(KeepServerFixture server) => _server = server;

        // The screens and GlobalContext name WPF types, which Mono lacks: the build's WPF reference assemblies let them load, so a
        // report runs from its filter screen; loaded without their ReferenceAssembly mark, their static constructors (empty there)
        // and the members that name what Mono's WindowsBase lacks. What the screens would run of WPF fails (empty bodies). Set up
        // as the test assembly loads: Mono takes an assembly it once failed to find as missing for good, and other tests load the client.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void LoadWpfFromReferenceAssemblies()
        {
            var folder = typeof(ReportLogicTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(x => x.Key == "ReferenceAssemblies").Value;
            var copies = Path.Combine(Path.GetTempPath(), "keep-wpf-" + Guid.NewGuid().ToString("N"));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                var path = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                var copy = Path.Combine(copies, Path.GetFileName(path));
                if (!File.Exists(path)) return null;
                lock (copies)
                    if (!File.Exists(copy))
                    {
                        var assembly = AssemblyDefinition.ReadAssembly(path);
                        assembly.CustomAttributes.Remove(assembly.CustomAttributes.Single(x => x.AttributeType.Name == "ReferenceAssemblyAttribute"));
                        bool Missing(TypeReference t) => t.Scope?.Name == "WindowsBase" && t.Resolve() == null;
                        foreach (var type in assembly.MainModule.GetTypes())
                        {
                            foreach (var method in type.Methods.Where(m => m.IsConstructor && m.IsStatic || m.Parameters.Select(p => p.ParameterType).Concat(new[] { m.ReturnType }).Concat(m.Overrides.Select(o => o.DeclaringType)).Any(Missing)).ToList()) type.Methods.Remove(method);
                            foreach (var face in type.Interfaces.Where(i => Missing(i.InterfaceType)).ToList()) type.Interfaces.Remove(face);
                            foreach (var field in type.Fields.Where(f => Missing(f.FieldType)).ToList()) type.Fields.Remove(field);
                        }
                        Directory.CreateDirectory(copies);
                        assembly.Write(copy);
                    }
                return Assembly.LoadFrom(copy); // (loaded from bytes, Mono crashed at the end of the run)
            };
        }

        public async Task InitializeAsync()
        {
            (_client, _root) = await _server.LoginAsync();
            _granted = (await KeepServerFixture.AddServiceAppAsync(_client, _root, AppKey, Granted)).Single(x => x.CommonName == Granted.Nickname).Key;
        }

        public Task DisposeAsync() => Task.CompletedTask;

        static string NewKey() => ObjectId.GenerateNewId().ToString();

        Task<PersonInfo> AddPersonAsync() =>
            _client.AddPersonAsync(_root, new PersonInfo { CommonName = "Pat " + Guid.NewGuid().ToString("N").Substring(0, 6), GivenName = "Pat", Surname = "Report" });

        // The people GlobalContext.ConvertPersonFilters picks for an access level: those linked to it, or the empty id, no one's.
        async Task<string[]> PeopleOfAsync(AccessLevelInfo level) =>
            (await _client.GetPeopleAsync(_root)).Where(x => x.ObjectLinks?.Any(y => y.Relation == "AccessLevel" && y.LinkedObjectKey == level.Key) == true).Select(x => x.Key).DefaultIfEmpty(ObjectId.Empty.ToString()).ToArray();

        // An access event of the person at a reader of a controller, as the driver publishes one (no short message).
        Task PublishAsync(PersonInfo person, string reader, string controller, DateTime time) =>
            _client.PublishEventAsync(_root, AppKey, Granted, time, new { MessageTime = time, Reader = "Door", DisplayedCardNumber = "7001" },
                new ObjectLinkItem { Relation = "Person", LinkedObjectKey = person.Key, CommonName = person.CommonName },
                new ObjectLinkItem { Relation = "Reader", LinkedObjectKey = reader, CommonName = "Door" },
                new ObjectLinkItem { Relation = "Controller", LinkedObjectKey = controller, CommonName = "Panel" });

        // An event type as the controller driver adds its Access Granted, whose text names the reason and the reader, and an
        // event of it for the person at each reader.
        async Task<EventTypeInfo> PublishAccessRequestsAsync(PersonInfo person, DateTime time, params string[] readers)
        {
            var requested = new MonikerItem { Namespace = "ReportTests", Nickname = "Access Request " + Guid.NewGuid().ToString("N").Substring(0, 6) };
            var type = await _client.AddEventTypeToAppAsync(await _client.GetAppByApiKeyAsync(_root, AppKey), new EventTypeInfo { CommonName = requested.Nickname, MessageTemplateLong = "Access Granted - {Reason} at {Reader}", Monikers = new[] { requested } });
            foreach (var reader in readers)
                await _client.PublishEventAsync(_root, AppKey, requested, time, new { MessageTime = time, Reader = reader, Reason = "Valid Card", EncodedCardNumber = 7005 },
                    new ObjectLinkItem { Relation = "Person", LinkedObjectKey = person.Key, CommonName = person.CommonName },
                    new ObjectLinkItem { Relation = "Controller", LinkedObjectKey = NewKey(), CommonName = "Panel" });
            return type;
        }

        // A full first page of the app's events, the newest 1000, of someone else, then one of the person behind it; waits for
        // all and opens the screens as the app.
        async Task PublishBehindAFullPageAsync(Func<PersonInfo, DateTime, Task> publish, PersonInfo person, PersonInfo other, DateTime time, AppInfo app)
        {
            for (var i = 0; i < 1000; i += 50)
                await Task.WhenAll(Enumerable.Range(i + 1, 50).Select(x => publish(other, time.AddSeconds(x))));
            await publish(person, time);
            await KeepServerFixture.Eventually(() => _client.GetEventsAsync(_root, 1, 1000, startingOn: time, endingOn: time.AddHours(1), forKeys: new[] { app.Key }), x => x.Count() == 1, 60);
            OpenScreens();
            typeof(GlobalContext).GetProperty(nameof(GlobalContext.KeepApiApp)).SetValue(null, app);
        }

        // The event history of the given keys around the time, once the events have been stored.
        async Task<List<dynamic>> EventHistoryAsync(FolderInfo folder, string[] keys, DateTime time, int rows, Client client = null)
        {
            var logic = new EventHistoryLogic(client ?? _client, "Events", folder);
            object parameters = logic.CreateEventHistoryReportPerams(false, false, keys, Tuple.Create(time.AddHours(-1), time.AddHours(1)), TimeZoneInfo.Utc);
            return (await KeepServerFixture.Eventually(() => logic.LoadData(parameters), x => x.Count == rows, 20)).Cast<dynamic>().ToList();
        }

        // The time & attendance rows of the people from the start to the end, in at the entry reader and out at the exit.
        Task<List<object>> TimeAttendanceAsync(string[] people, string entry, string exit, DateTime start, DateTime end)
        {
            var logic = new TimeAttendenceReportLogic(_client, "Events", _root);
            return logic.LoadData(logic.CreateTimeAndAttendanceReportPerams(false, false, people, new[] { entry }, new[] { exit }, new[] { _granted }, Tuple.Create(start, end)), true);
        }

        // The work-week rows and the work-week summary rows of the people in the week of the day, in at the entry reader and
        // out at the exit, once the summary's cells list the given number of reads.
        async Task<(List<dynamic> Days, List<dynamic> Summary)> WorkWeekAsync(string[] people, string entry, string exit, DateTime day, int reads)
        {
            var week = new WorkWeekReportLogic(_client, "Events", _root);
            var summary = new WorkWeekReportSummaryLogic(_client, "Events", _root);
            object parameters = summary.CreateWorkWeekSummaryReportPerams(false, false, people, new[] { entry }, new[] { exit }, new[] { _granted }, Tuple.Create(day, day.AddDays(6)));
            var rows = await KeepServerFixture.Eventually(() => summary.LoadData(parameters, true),
                x => x.Cast<dynamic>().Sum(y => Regex.Matches((string)(y.Sunday + y.Monday + y.Tuesday + y.Wednesday + y.Thursday + y.Friday + y.Saturday), "Reader").Count) == reads, 20);
            var days = await week.LoadData(week.CreateWorkWeekReportPerams(false, false, people, new[] { entry }, new[] { exit }, new[] { _granted }, Tuple.Create(day, day.AddDays(6)), 0, 0), true);
            return (days.Cast<dynamic>().ToList(), rows.Cast<dynamic>().ToList());
        }

        [Fact]
        public async Task Time_and_attendance_adds_up_a_weeks_in_and_out_times_and_a_week_without_events_gives_zero()
        {
            var person = await AddPersonAsync();
            string entry = NewKey(), exit = NewKey(), controller = NewKey();
            var monday = new DateTime(2026, 1, 5, 8, 0, 0, DateTimeKind.Utc);
            await PublishAsync(person, entry, controller, monday);
            await PublishAsync(person, exit, controller, monday.AddHours(4.5));

            Task<List<object>> Week(DateTime start) => TimeAttendanceAsync(new[] { person.Key }, entry, exit, start, start.AddDays(6));
            dynamic worked = (await KeepServerFixture.Eventually(() => Week(monday.Date), x => x.Count == 1 && ((dynamic)x[0]).Monday != "00:00:00", 20)).Single();
            dynamic none = (await Week(monday.Date.AddDays(7))).Single();

            Assert.Equal("04:30:00", worked.Monday);
            Assert.Equal("00:00:00", worked.Tuesday);
            Assert.Equal(person.CommonName, none.CommonName);
            Assert.Equal("00:00:00", none.Monday);
        }

        [Fact]
        public async Task Time_and_attendance_over_two_weeks_gives_each_week_only_its_own_times()
        {
            var person = await AddPersonAsync();
            string entry = NewKey(), exit = NewKey(), controller = NewKey();
            var monday = new DateTime(2026, 5, 4, 8, 0, 0, DateTimeKind.Utc);
            await PublishAsync(person, entry, controller, monday);
            await PublishAsync(person, exit, controller, monday.AddHours(4.5));
            await PublishAsync(person, entry, controller, monday.AddDays(8));
            await PublishAsync(person, exit, controller, monday.AddDays(8).AddHours(1));

            var weeks = (await KeepServerFixture.Eventually(() => TimeAttendanceAsync(new[] { person.Key }, entry, exit, monday.Date, monday.Date.AddDays(13)),
                x => x.Count == 2 && ((dynamic)x[0]).Monday != "00:00:00" && ((dynamic)x[1]).Tuesday != "00:00:00", 20)).Cast<dynamic>().ToList();

            Assert.Equal(new[] { "04:30:00", "00:00:00" }, weeks.Select(x => (string)x.Monday));
            Assert.Equal(new[] { "00:00:00", "01:00:00" }, weeks.Select(x => (string)x.Tuesday));
        }

        [Fact]
        public async Task Time_and_attendance_lists_one_row_a_week_for_one_two_and_seven_weeks()
        {
            var person = await AddPersonAsync();
            var sunday = new DateTime(2026, 10, 25, 0, 0, 0, DateTimeKind.Utc);

            // Sun 25 Oct - Sat 12 Dec is seven weeks (48 days).
            foreach (var weeks in new[] { 1, 2, 7 })
                Assert.Equal(weeks, (await TimeAttendanceAsync(new[] { person.Key }, NewKey(), NewKey(), sunday, sunday.AddDays(weeks * 7 - 1))).Count);
        }

        [Fact]
        public async Task Work_week_and_its_summary_add_up_an_in_and_out_pair_which_entry_exit_and_attendance_list()
        {
            var person = await AddPersonAsync();
            string entry = NewKey(), exit = NewKey();
            var monday = new DateTime(2026, 6, 1, 8, 0, 0, DateTimeKind.Utc);
            await PublishAsync(person, entry, NewKey(), monday);
            await PublishAsync(person, exit, NewKey(), monday.AddHours(8.5));

            var (days, summary) = await WorkWeekAsync(new[] { person.Key }, entry, exit, monday.Date, 2);
            var worked = days.Single(x => x.date == monday.Date);
            var entryExit = new EntryExitLogic(_client, "Events", _root);
            var listed = await entryExit.LoadData((object)entryExit.CreateEntryExitReportPerams(false, false, new[] { person.Key }, new[] { entry }, new[] { exit }, new[] { _granted }, Tuple.Create(monday.Date, monday.Date.AddDays(6))), true);
            var attendance = new CardholderAttendanceReportLogic(_client, "Events", _root);
            var arrived = await attendance.LoadData((object)attendance.CreateCardholderAttendanceReportParams(false, false, false, new[] { _granted }, new[] { person.Key }, TimeZoneInfo.Utc, monday.Date), true);

            Assert.Equal(person.CommonName, ((dynamic)listed.Single()).CommonName);
            Assert.Equal(monday, ((dynamic)arrived.Single()).ArrivalTime);

            Assert.Equal("08:30:00", summary.Single().MondayTotal);
            Assert.Equal(monday.ToShortTimeString(), worked.InTime);
            Assert.Equal(monday.AddHours(8.5).ToShortTimeString(), worked.OutTime);
            Assert.Equal(TimeSpan.FromHours(8.5), worked.Total);
        }

        [Fact]
        public async Task Work_week_lists_a_day_with_an_in_read_and_no_out_read_and_the_rest_of_the_week()
        {
            var person = await AddPersonAsync();
            string entry = NewKey(), exit = NewKey();
            var monday = new DateTime(2026, 6, 22, 8, 0, 0, DateTimeKind.Utc);
            await PublishAsync(person, entry, NewKey(), monday);

            var (days, _) = await WorkWeekAsync(new[] { person.Key }, entry, exit, monday.Date, 1);
            var worked = days.Single(x => x.date == monday.Date);

            Assert.Equal(7, days.Count);
            Assert.Equal(monday.ToShortTimeString(), worked.InTime);
            Assert.Equal("", worked.OutTime);
            Assert.Equal(TimeSpan.Zero, worked.Total);
        }

        [Fact]
        public async Task Work_week_by_access_level_reports_the_people_linked_to_it_and_an_access_level_without_people_gives_no_rows()
        {
            var level = await _client.AddAccessLevelAsync(_root, new AccessLevelInfo { CommonName = "Shift " + Guid.NewGuid().ToString("N").Substring(0, 6) });
            var empty = await _client.AddAccessLevelAsync(_root, new AccessLevelInfo { CommonName = "Empty " + Guid.NewGuid().ToString("N").Substring(0, 6) });
            var staff = await AddPersonAsync();
            await _client.SetAccessLevelForPersonAsync(staff, level);
            string entry = NewKey(), exit = NewKey();
            var monday = new DateTime(2026, 6, 8, 8, 0, 0, DateTimeKind.Utc);
            await PublishAsync(staff, entry, NewKey(), monday);
            await PublishAsync(staff, exit, NewKey(), monday.AddHours(8.5));

            // The work-week screens hand the logic the people of the access level, as time & attendance does.
            var (days, summary) = await WorkWeekAsync(await PeopleOfAsync(level), entry, exit, monday.Date, 2);
            var nobody = await PeopleOfAsync(empty);

            Assert.Equal(staff.CommonName, summary.Single().CommonName);
            Assert.Equal(TimeSpan.FromHours(8.5), days.Single(x => x.CommonName == staff.CommonName && x.date == monday.Date).Total);
            Assert.Empty(await TimeAttendanceAsync(nobody, entry, exit, monday.Date, monday.Date.AddDays(6)));
            Assert.Empty((await WorkWeekAsync(nobody, entry, exit, monday.Date, 0)).Days);
        }

        [Fact]
        public async Task Assigned_cards_expiring_after_a_date_are_those_whose_expiry_is_later()
        {
            var person = await AddPersonAsync();
            var now = DateTime.UtcNow;
            await _client.AddCardAssignmentAsync(person, new CardAssignmentInfo { EncodedCardNumber = 7001, DisplayCardNumber = "7001", ActiveOn = now.AddDays(-30), ExpiresOn = now.AddYears(1) });
            await _client.AddCardAssignmentAsync(person, new CardAssignmentInfo { EncodedCardNumber = 7002, DisplayCardNumber = "7002", ActiveOn = now.AddDays(-1), ExpiresOn = now.AddDays(10) });

            var logic = new AllAssignedCardsReportLogic(_client, "KeepObjects", _root);
            var rows = await logic.LoadData(logic.CreateAllAssignedCardsReportPerams(false, false, false, 0, TimeZoneInfo.Utc, null, null, expiresAfter: now.AddDays(30)));

            Assert.Equal(new[] { "7001" }, rows.Cast<dynamic>().Where(x => x.Person == person.CommonName).Select(x => (string)x.EncodedCardNumber));
        }

        [Fact]
        public async Task Event_history_matches_people_so_an_access_level_filter_needs_the_people_linked_to_it()
        {
            var level = await _client.AddAccessLevelAsync(_root, new AccessLevelInfo { CommonName = "Staff " + Guid.NewGuid().ToString("N").Substring(0, 6) });
            var staff = await AddPersonAsync();
            var visitor = await AddPersonAsync();
            await _client.SetAccessLevelForPersonAsync(staff, level);
            var time = new DateTime(2026, 2, 2, 9, 0, 0, DateTimeKind.Utc);
            await PublishAsync(staff, NewKey(), NewKey(), time);
            await PublishAsync(visitor, NewKey(), NewKey(), time);

            var people = await PeopleOfAsync(level);

            Assert.Equal(new[] { staff.Key }, people);
            Assert.Single(await EventHistoryAsync(_root, people, time, 1));
            Assert.Empty(await EventHistoryAsync(_root, new[] { level.Key }, time, 0));
        }

        // The screens reach the server through GlobalContext's client; the DevExpress stand-in's icons are drawn with WPF, its cache is given none.
        void OpenScreens() => OpenScreens(_client);

        internal static void OpenScreens(Client client)
        {
            var images = (System.Collections.IDictionary)typeof(DevExpress.Xpf.Core.DXImageHelper).GetField("images", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            images[16] = images[32] = null;
            typeof(GlobalContext).GetProperty(nameof(GlobalContext.Client)).SetValue(null, client);
        }

        // The rows of the report that a filter screen's Run opens, its filters (where it has them) and data loaded as its view's Loaded does, once there are some.
        Task<List<T>> RunAsync<T>(Action run) => KeepServerFixture.Eventually(async () =>
        {
            object opened = null;
            Messenger.Default.Register<object>(this, true, x => opened = x);
            run();
            Messenger.Default.Unregister(this);
            var report = (GenericReportViewModel<T>)await ((Func<Task<PanelViewModel>>)opened.GetType().GetProperty("ViewModelFactory").GetValue(opened))();
            await ((Task)report.GetType().GetMethod("LoadFilters")?.Invoke(report, null) ?? Task.CompletedTask);
            await report.LoadData();
            return report.ReportData.ToList();
        }, x => x.Any(), 20);

        [Fact]
        public async Task Entry_exit_cardholder_attendance_and_card_deactivation_by_access_level_list_its_holders()
        {
            var level = await _client.AddAccessLevelAsync(_root, new AccessLevelInfo { CommonName = "Hall " + Guid.NewGuid().ToString("N").Substring(0, 6) });
            // As the person screen adds a new person with a level (a link named, as the Card Deactivation rows read it).
            var holder = await _client.AddPersonAsync(_root, new PersonInfo { CommonName = "Pat " + Guid.NewGuid().ToString("N").Substring(0, 6), GivenName = "Pat", Surname = "Holder", ObjectLinks = new[] { level.AsObjectLink("AccessLevel") } });
            string entry = NewKey(), exit = NewKey();
            var monday = new DateTime(2026, 6, 15, 8, 0, 0, DateTimeKind.Utc);
            foreach (var (person, number) in new[] { (holder, 7003), (await AddPersonAsync(), 7004) })
            {
                await PublishAsync(person, entry, NewKey(), monday);
                await PublishAsync(person, exit, NewKey(), monday.AddHours(8));
                var card = await _client.AddCardAssignmentAsync(person, new CardAssignmentInfo { EncodedCardNumber = number, DisplayCardNumber = number.ToString(), ActiveOn = monday, ExpiresOn = monday.AddYears(1) });
                card.IsDisabled = true; // as the person screen's Deactivate and save
                await _client.UpdateCardAssignmentAsync(card);
            }
            OpenScreens();
            typeof(GlobalContext).GetProperty(nameof(GlobalContext.AccessGrantedEventType)).SetValue(null, new EventTypeInfo { Key = _granted });
            var picked = new AssociationViewModel(level, true);

            var entryExit = await EntryExitReportFilterViewModel.Create(_root, null, new EntryAndExitMetadata());
            entryExit.InReaders.Add(new AssociationViewModel(new BaseInfo { Key = entry }, true));
            entryExit.OutReaders.Add(new AssociationViewModel(new BaseInfo { Key = exit }, true));
            entryExit.DayInWeek = monday;
            entryExit.PeopleFilterType = PeopleFilterType.AccessLevels;
            entryExit.AccessLevels.Add(picked);
            var attendance = await CardholderAttendanceReportFilterViewModel.Create(_root, null, new CardholderAttendanceMetadata());
            attendance.ReportDate = monday;
            attendance.PeopleFilterType = PeopleFilterType.AccessLevels;
            attendance.AccessLevels.Add(picked);
            var deactivation = await CardDeactivationReportFilterViewModel.Create(_root, null, new CardDeactivationMetadata());
            deactivation.PeopleFilterType = PeopleFilterType.AccessLevels;
            deactivation.AccessLevels.Add(picked);

            Assert.Equal(new[] { holder.CommonName }, (await RunAsync<EntryExitReportItemModel>(entryExit.RunTask)).Select(x => x.CommonName));
            Assert.Equal(new[] { holder.CommonName }, (await RunAsync<CardholderAttendanceReportItemModel>(attendance.RunTask)).Select(x => x.Person));
            Assert.Equal(new[] { holder.CommonName }, (await RunAsync<CardDeactivationReportItemModel>(deactivation.RunTask)).Select(x => x.Person));
        }

        [Fact]
        public async Task Access_request_lists_a_persons_events_with_their_text()
        {
            var person = await AddPersonAsync();
            var type = await PublishAccessRequestsAsync(person, new DateTime(2026, 7, 6, 9, 0, 0, DateTimeKind.Utc), "Back", "Front");
            OpenScreens();
            var filter = await AccessRequestReportFilterViewModel.Create(_root, null, new AccessRequestMetadata());
            filter.AssignedEventTypes.Add(new AssociationViewModel(type, true));
            filter.AssignedPeople.Add(new AssociationViewModel(person, true));

            var rows = await RunAsync<AccessRequestReportItemModel>(filter.RunTask);

            Assert.Equal(new[] { "Access Granted - Valid Card at Back", "Access Granted - Valid Card at Front" }, rows.Select(x => (string)x.Event).OrderBy(x => x));
        }

        [Fact]
        public async Task Access_request_with_person_details_hidden_lists_the_events_of_a_deleted_person_by_their_key()
        {
            var person = await AddPersonAsync();
            var type = await PublishAccessRequestsAsync(person, new DateTime(2026, 7, 13, 9, 0, 0, DateTimeKind.Utc), "Front");
            await _client.DeletePersonAsync(person); // the event stays; the people of the instance no longer hold them
            OpenScreens();
            var filter = await AccessRequestReportFilterViewModel.Create(_root, null, new AccessRequestMetadata());
            filter.HidePersonDetails = true;
            filter.AssignedEventTypes.Add(new AssociationViewModel(type, true));
            filter.AssignedPeople.Add(new AssociationViewModel(person, true));

            var rows = await RunAsync<AccessRequestReportItemModel>(filter.RunTask);

            Assert.Equal(person.Key, (string)rows.Single().Person);
        }

        [Fact]
        public async Task Card_deactivation_lists_a_holder_whose_access_level_link_has_no_name()
        {
            var level = await _client.AddAccessLevelAsync(_root, new AccessLevelInfo { CommonName = "Gate " + Guid.NewGuid().ToString("N").Substring(0, 6) });
            // A person added with a link to the level by its key alone, as the server stores it.
            var holder = await _client.AddPersonAsync(_root, new PersonInfo { CommonName = "Pat " + Guid.NewGuid().ToString("N").Substring(0, 6), GivenName = "Pat", Surname = "Holder", ObjectLinks = new[] { new ObjectLinkItem { Relation = "AccessLevel", LinkedObjectKey = level.Key } } });
            var monday = new DateTime(2026, 6, 29, 8, 0, 0, DateTimeKind.Utc);
            var card = await _client.AddCardAssignmentAsync(holder, new CardAssignmentInfo { EncodedCardNumber = 7007, DisplayCardNumber = "7007", ActiveOn = monday, ExpiresOn = monday.AddYears(1) });
            card.IsDisabled = true; // as the person screen's Deactivate and save
            await _client.UpdateCardAssignmentAsync(card);
            OpenScreens();
            var deactivation = await CardDeactivationReportFilterViewModel.Create(_root, null, new CardDeactivationMetadata());
            deactivation.PeopleFilterType = PeopleFilterType.AssignedPeople;
            deactivation.AssignedPeople.Add(new AssociationViewModel(holder, true));

            var rows = await RunAsync<CardDeactivationReportItemModel>(deactivation.RunTask);

            Assert.Equal(new[] { (holder.CommonName, "") }, rows.Select(x => ((string)x.Person, (string)x.AccessLevels)));
        }

        [Fact]
        public async Task Access_request_filter_opens_a_saved_job_on_its_custom_form_time_frame()
        {
            OpenScreens();
            var filter = await AccessRequestReportFilterViewModel.Create(_root, null, new AccessRequestMetadata { TimeFrame = "1d", CustomFormTimeFrame = "12M" });

            filter.LoadScheduledReportData();

            Assert.Equal("12M", filter.TimeSpanCustomForms);
            Assert.Equal("1d", filter.TimeSpan);
        }

        [Fact]
        public async Task Acknowledging_an_event_in_a_view_of_several_cameras_before_picking_one_opens_its_details()
        {
            // A view's player has no selected camera until a tile is clicked.
            var player = DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new VideoPlayerViewModel());
            player.Folder = _root;
            player.EventMessage = EventMessageViewModel.Create(new EventMessageData { MessageShort = "Door Forced" });
            object opened = null;
            Messenger.Default.Register<object>(this, true, x => opened = x);
            player.Acknowledge();
            Messenger.Default.Unregister(this);

            var details = await ((Func<Task<PanelViewModel>>)opened.GetType().GetProperty("ViewModelFactory").GetValue(opened))();

            Assert.Same(player.EventMessage, ((EventDetailsViewModel)details).EventMessages.Single());
        }

        [Fact]
        public async Task Audit_log_report_of_a_person_loads_their_events_past_a_full_page_of_other_peoples()
        {
            var app = await _client.GetAppByApiKeyAsync(_root, AppKey);
            PersonInfo person = await AddPersonAsync(), other = await AddPersonAsync();
            var time = new DateTime(2026, 8, 3, 9, 0, 0, DateTimeKind.Utc);
            Task Publish(PersonInfo who, DateTime at) => _client.PublishEventAsync(_root, AppKey, Granted, at, new { MessageTime = at }, who.AsObjectLink("Person"), app.AsObjectLink("App"));
            // The newest 1000, a full first page, are of someone else; the person's comes on the second.
            await PublishBehindAFullPageAsync(Publish, person, other, time, app);
            var report = await ReportViewModel.Create(_root, new GenericInfo { CommonName = "Audit Logs", Values = Newtonsoft.Json.JsonConvert.SerializeObject(new ReportModel { ReportType = "AuditLogs", AssociatedType = "None" }) });
            report.ReportFilterViewModel = new ReportFilterViewModel { StartDate = time, EndDate = time.AddHours(1) };
            report.ReportFilterViewModel.AssignedPeople.Add(new AssociationViewModel(person, true));

            // As GenerateReport loads the report's rows once the filters are picked.
            await (Task)typeof(ReportViewModel).GetMethod("LoadReportTypeData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(report, null);
            var rows = (IEnumerable<ReportItemViewModel>)typeof(ReportViewModel).GetField("KeepObjects", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(report);

            Assert.Equal(person.Key, ((EventMessageData)rows.Single().Object).ObjectLinks.Single(x => x.Relation == "Person").LinkedObjectKey);
        }

        [Fact]
        public async Task Card_deactivation_audit_log_loads_each_person_once_when_one_person_has_a_full_batch_of_events()
        {
            var app = await _client.GetAppByApiKeyAsync(_root, AppKey);
            PersonInfo person = await AddPersonAsync(), other = await AddPersonAsync();
            var time = new DateTime(2026, 8, 10, 9, 0, 0, DateTimeKind.Utc);
            // A card deactivation as the server records it, for the person and the app.
            Task Publish(PersonInfo who, DateTime at) => _client.PublishEventAsync(_root, AppKey, Granted, at, new { MessageTime = at, Action = "PUT", Types = new[] { "CardAssignment", "Person" }, AfterData = new { IsDisabled = true } }, who.AsObjectLink("Person"), app.AsObjectLink("App"));
            // The newest 1000, the first 1000 person links, are of someone else; the person's is the 1001st.
            await PublishBehindAFullPageAsync(Publish, person, other, time, app);
            var report = await ReportViewModel.Create(_root, new GenericInfo { CommonName = "Card Deactivations", Values = Newtonsoft.Json.JsonConvert.SerializeObject(new ReportModel { ReportType = "AuditLogs", AssociatedType = "None", Filters = new[] { new ReportFilterModel { Type = "CardDeactivation" } } }) });
            report.ReportFilterViewModel = new ReportFilterViewModel { StartDate = time, EndDate = time.AddHours(1) };

            // As GenerateReport loads the report's rows once the filters are picked.
            await (Task)typeof(ReportViewModel).GetMethod("LoadReportTypeData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(report, null);
            var people = (IEnumerable<PersonInfo>)typeof(ReportViewModel).GetField("People", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(report);

            Assert.Equal(1001, ((IEnumerable<ReportItemViewModel>)typeof(ReportViewModel).GetField("KeepObjects", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(report)).Count());
            Assert.Equal(new[] { other.Key, person.Key }.OrderBy(x => x), people.Select(x => x.Key).OrderBy(x => x));
        }

        [Fact]
        public async Task Reader_modes_report_flags_a_readers_default_mode_as_default_and_its_other_modes_as_not()
        {
            OpenScreens();
            var report = await ReaderModesReportViewModel.Create(_root, new GenericInfo { CommonName = "Reader Modes" }, null, null);
            HgProcedureInfo Mode(string name) => new HgProcedureInfo { Key = NewKey(), CommonName = name };
            var defaultOnly = Mode("Card Only");
            report.Readers.Add(new ReaderModesReportViewModel.ReaderModeDataItem { Reader = new DorveviaReaderInfo { Key = NewKey() }, DefaultReaderModeKey = defaultOnly.Key, DefaultReaderMode = defaultOnly, ReaderModes = new HgProcedureInfo[0] });
            report.Readers.Add(new ReaderModesReportViewModel.ReaderModeDataItem { Reader = new DorveviaReaderInfo { Key = NewKey() }, ReaderModes = new[] { Mode("Unlocked") } });

            // As GenerateReport builds the rows once the readers and their modes are loaded.
            typeof(ReaderModesReportViewModel).GetMethod("AddReportData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(report, null);

            Assert.Equal(new[] { ("Card Only", true), ("Unlocked", false) }, report.ReportData.Select(x => (x.Mode.CommonName, x.DefaultReaderMode)));
        }

        [Fact]
        public async Task Reader_modes_report_shows_the_default_action_for_a_mode_without_a_trigger()
        {
            OpenScreens();
            var report = await ReaderModesReportViewModel.Create(_root, new GenericInfo { CommonName = "Reader Modes" }, null, null);
            // As the reader screen saves a reader's default mode: one Change ACR mode action, and no trigger.
            var actions = Newtonsoft.Json.JsonConvert.SerializeObject(new Lanmerel.Keep.Dorvevia.Actions.ActionList { Actions = new Lanmerel.Keep.Dorvevia.Actions.Action[] { new Lanmerel.Keep.Dorvevia.Actions.ChangeACRMode { Mode = 5 } } },
                new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto, TypeNameAssemblyFormatHandling = Newtonsoft.Json.TypeNameAssemblyFormatHandling.Simple });
            var mode = new HgProcedureInfo { Key = NewKey(), CommonName = "Card Only", Actions = actions };
            report.Readers.Add(new ReaderModesReportViewModel.ReaderModeDataItem { Reader = new DorveviaReaderInfo { Key = NewKey() }, DefaultReaderModeKey = mode.Key, DefaultReaderMode = mode, ReaderModes = new HgProcedureInfo[0] });

            typeof(ReaderModesReportViewModel).GetMethod("AddReportData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(report, null);

            Assert.Equal(Properties.Resources.Default_Action, report.ReportData.Single().Action);
        }

        [Fact]
        public void Double_clicking_points_of_two_panels_in_one_folder_opens_each_panels_own_editor()
        {
            // The main window reuses an open document of the key asked for.
            var keys = new List<string>();
            Messenger.Default.Register<object>(this, true, x => { if (x.GetType().Name == "ShowDocumentRequest") keys.Add((string)x.GetType().GetProperty("Key").GetValue(x)); });
            foreach (var panel in new[] { NewKey(), NewKey() })
                PointsItemNodeViewModel.Create(_root, new BoschPointInfo { Key = NewKey(), CommonName = "Point" }, new BoschPanelInfo { Key = panel }).DoubleClick();
            Messenger.Default.Unregister(this);

            Assert.Equal(2, keys.Distinct().Count());
        }

        static int Timeout(string query) => int.Parse(Regex.Match(query, "queryTimeout=(\\d+)").Groups[1].Value);

        [Fact]
        public async Task Reports_ask_the_server_for_at_most_30_s_outside_the_root_instance()
        {
            var person = await AddPersonAsync();
            var time = new DateTime(2026, 3, 2, 9, 0, 0, DateTimeKind.Utc);
            await PublishAsync(person, NewKey(), NewKey(), time);
            var folder = await _client.AddChildFolderAsync(_root, "Site " + Guid.NewGuid().ToString("N").Substring(0, 6));
            var asked = new List<string>();
            var client = new Client(_server.BaseAddress, _client.TokenResponse);
            client.FlurlClient.Settings.BeforeCall = call => { lock (asked) asked.Add(call.Request.RequestUri.Query); };

            Assert.Single(await EventHistoryAsync(_root, new[] { person.Key }, time, 1, client));
            var fromRoot = asked.Select(Timeout).ToList();
            asked.Clear();
            Assert.Empty(await EventHistoryAsync(folder, new[] { person.Key }, time, 0, client)); // answered, not refused

            Assert.Equal(new[] { 60, 600 }, fromRoot.Distinct().OrderBy(x => x));
            Assert.Equal(new[] { 30 }, asked.Select(Timeout).Distinct());
        }

        [Fact]
        public async Task Event_history_shows_an_empty_short_message_as_empty_text()
        {
            var person = await AddPersonAsync();
            var time = new DateTime(2026, 4, 6, 9, 0, 0, DateTimeKind.Utc);
            await PublishAsync(person, NewKey(), NewKey(), time);

            Assert.Equal("", (string)(await EventHistoryAsync(_root, new[] { person.Key }, time, 1)).Single().MessageShort);
        }

        [Fact]
        public async Task A_visit_list_given_the_change_notice_of_a_visit_outside_its_dates_adds_no_row()
        {
            var start = new DateTime(2026, 5, 4, 9, 0, 0, DateTimeKind.Utc);
            var visit = await _client.AddVisitAsync(_root, new VisitInfo { CommonName = "Visit " + Guid.NewGuid().ToString("N").Substring(0, 6), StartingOn = start, EndingOn = start.AddHours(2), Location = "Lobby" });
            OpenScreens();
            // The list queues change notices on the UI thread's context; the test's thread has none of its own.
            var context = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Threading.SynchronizationContext());
            var list = await VisitsListViewModel.Create(_root);
            System.Threading.SynchronizationContext.SetSynchronizationContext(context);
            list.FromDate = list.ToDate = new DateTime(2026, 5, 11); // the week after

            await list.UpdateVisit(visit.Key); // as the visit's change notice has it done

            Assert.Empty(list.Items);
        }

        [Fact]
        public async Task Event_history_loads_past_a_full_page_holding_an_event_of_a_folder_it_does_not_list()
        {
            var folder = await _client.AddChildFolderAsync(_root, "Site " + Guid.NewGuid().ToString("N").Substring(0, 6));
            var person = await AddPersonAsync();
            var time = new DateTime(2026, 9, 7, 9, 0, 0, DateTimeKind.Utc);
            Task Publish(FolderInfo where, DateTime at) => _client.PublishEventAsync(where, AppKey, Granted, at, new { MessageTime = at }, person.AsObjectLink("Person"));
            // The newest is of the other folder, so the first page of 200 holds 199 of the listed folder's; the 200th is on the next.
            await Publish(folder, time.AddSeconds(201));
            for (var i = 0; i < 200; i += 50)
                await Task.WhenAll(Enumerable.Range(i + 1, 50).Select(x => Publish(_root, time.AddSeconds(x))));
            await KeepServerFixture.Eventually(() => _client.GetEventsAsync(_root, 0, 1000, true, true, startingOn: time, endingOn: time.AddHours(1), forKeys: new[] { person.Key }), x => x.Count() == 201, 60);
            OpenScreens();
            var history = await EventHistoryViewModel.Create(_root, new BaseInfo[] { person });
            history.StartDate = time;
            history.EndDate = time.AddHours(1);
            // As Initialize loads them: no floorplans or cameras, and the folders listed (not the other one).
            typeof(EventHistoryViewModel).GetProperty("FloorplanHardwareItems", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(history, new FloorplanHardwareItemInfo[0]);
            typeof(EventHistoryViewModel).GetField("CameraObjectLinksOnHardware", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(history, new BsonDocument[0]);
            history.Folders = new System.Collections.ObjectModel.ObservableCollection<FolderInfo> { _root };
            history.EventLimit = true;
            history.IncludeChildFolders = true;

            await history.Refresh();

            Assert.Equal(200, history.Items.Count);
        }
    }
}

namespace System.Runtime.CompilerServices
{
    // The attribute the compiler reads for a module initializer, which .NET Framework lacks.
    sealed class ModuleInitializerAttribute : Attribute { }
}
