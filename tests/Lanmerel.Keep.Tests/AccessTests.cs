using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Xunit;

namespace Lanmerel.Keep.Tests
{
    public class AccessTests : ServerTestBase
    {
        public AccessTests(KeepServerFixture server) : base(server) { }

        [Fact]
        public async Task A_schedule_and_an_access_level_given_to_a_person_are_added_read_updated_and_deleted()
        {
            var schedule = await Client.AddScheduleAsync(Root, new ScheduleInfo { CommonName = Unique("Office hours ") });
            var level = await Client.AddAccessLevelAsync(Root, new AccessLevelInfo { CommonName = Unique("Staff ") });

            Assert.Contains(await Client.GetSchedulesAsync(Root), x => x.Key == schedule.Key);
            Assert.Contains(await Client.GetAccessLevelsAsync(Root), x => x.Key == level.Key);

            var person = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = Unique("Sam "), GivenName = "Sam", Surname = "Staff" });
            await Client.SetAccessLevelForPersonAsync(person, level);
            // The person's link carries the level's name, as the reports print it.
            Assert.Contains((await Client.GetByHrefAsync<PersonInfo>(person.Href)).ObjectLinks, x => x.Relation == "AccessLevel" && x.CommonName == level.CommonName);
            Assert.Contains(await Client.GetAccessLevelsForPersonAsync(person), x => x.Key == level.Key);
            await Client.RemoveAccessLevelFromPersonAsync(person, level);
            Assert.DoesNotContain(await Client.GetAccessLevelsForPersonAsync(person) ?? new AccessLevelInfo[0], x => x.Key == level.Key);

            level.CommonName = Unique("Staff renamed ");
            await Client.UpdateAccessLevelAsync(level);
            Assert.Equal(level.CommonName, (await Client.GetByHrefAsync<AccessLevelInfo>(level.Href)).CommonName);
            schedule.CommonName = Unique("Night ");
            await Client.UpdateScheduleAsync(schedule);
            Assert.Equal(schedule.CommonName, (await Client.GetByHrefAsync<ScheduleInfo>(schedule.Href)).CommonName);

            await Client.DeleteAccessLevelAsync(level);
            await Client.DeleteScheduleAsync(schedule);
            Assert.DoesNotContain(await Client.GetAccessLevelsAsync(Root), x => x.Key == level.Key);
            Assert.DoesNotContain(await Client.GetSchedulesAsync(Root), x => x.Key == schedule.Key);
        }

        [Fact]
        public async Task A_group_s_right_removed_takes_its_member_s_access_away()
        {
            var folder = await Client.AddChildFolderAsync(Root, Unique("Shared "));
            var person = await Client.AddPersonAsync(folder, new PersonInfo { CommonName = Unique("Pat "), GivenName = "Pat", Surname = "Shared" });
            var group = await Client.AddGroupAsync(Root, new GroupInfo { CommonName = Unique("Shared readers ") });
            var user = await Client.AddUserAsync(Root, new UserInfo { CommonName = "Reader", Username = Unique("reader") });
            await Client.ChangePasswordAsync(user, "ReaderPassword1!");
            await Client.AddUserToGroupAsync(user, group);
            // As the Permissions dialog gives and then removes the group's right on the folder.
            var right = await Client.AddOperationRightsAsync(folder, "KeepApi", group.Key,
                new OperationRightInfo { CommonName = group.CommonName, System = "*", Actions = new[] { "Read", "List" }, GrantType = GrantTypes.Grant, Enabled = true });
            var reader = new Client(Server.BaseAddress);
            await reader.LoginAsync(Server.RootInstance, user.Username, "ReaderPassword1!");
            Assert.Contains(await reader.GetPeopleAsync(folder), x => x.Key == person.Key);

            await Client.DeleteOperationRightsAsync(right);
            Assert.DoesNotContain(await reader.GetPeopleAsync(folder) ?? new PersonInfo[0], x => x.Key == person.Key);
        }
    }
}
