using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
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
    }
}
