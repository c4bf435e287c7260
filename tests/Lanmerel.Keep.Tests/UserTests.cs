using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using Xunit;

namespace Lanmerel.Keep.Tests
{
    public class UserTests : ServerTestBase
    {
        public UserTests(KeepServerFixture server) : base(server) { }

        [Fact]
        public async Task A_user_joins_a_group_and_both_are_updated_and_deleted()
        {
            var group = await Client.AddGroupAsync(Root, new GroupInfo { CommonName = Unique("Operators "), Description = "operators" });
            var user = await Client.AddUserAsync(Root, new UserInfo { CommonName = "Op", Username = Unique("op") });

            await Client.AddUserToGroupAsync(user, group);
            Assert.Contains(await Client.GetUsersInGroupAsync(group), x => x.Key == user.Key);

            group.Description = "night operators";
            await Client.UpdateGroupAsync(group);
            Assert.Contains(await Client.GetGroupsAsync(Root), x => x.Key == group.Key && x.Description == "night operators");

            await Client.RemoveUserFromGroupAsync(user, group);
            Assert.DoesNotContain(await Client.GetUsersInGroupAsync(group), x => x.Key == user.Key);
            // Users and groups are deleted by flag (lists no longer show them).
            await Client.DeleteUserAsync(user);
            await Client.DeleteGroupAsync(group);
        }
    }
}
