using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Xunit;

namespace Lanmerel.Keep.Tests
{
    public class UserTests : ServerTestBase
    {
        public UserTests(KeepServerFixture server) : base(server) { }

        // A user with a password and a person of its own, and a client logged in as that user.
        async Task<(UserInfo User, PersonInfo Person, Client Client)> AddUserWithPersonAsync(string name)
        {
            var username = Unique(name.ToLower());
            var user = await Client.AddUserAsync(Root, new UserInfo { CommonName = name, Username = username });
            await Client.ChangePasswordAsync(user, "FirstPassword1!");
            var person = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = Unique(name + " "), GivenName = name, Surname = "User" });
            await Client.SetUserForPersonAsync(person, user);
            var client = new Client(Server.BaseAddress);
            await client.LoginAsync(Server.RootInstance, username, "FirstPassword1!");
            return (user, person, client);
        }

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

        [Fact]
        public async Task A_password_set_without_keeping_TFA_leaves_the_user_without_it()
        {
            var (user, person, tess) = await AddUserWithPersonAsync("Tess");
            await Client.AddAddressAsync(person, new PhoneInfo { Type = "Mobile", Number = "+15550101" });
            await tess.EnableTfaAsync("FirstPassword1!");
            Assert.True((await Client.GetByHrefAsync<UserInfo>(user.Href)).TwoFactorEnabled);

            // As the client's user screen does with Reset TFA checked.
            await Client.ChangePasswordAsync(user, "SecondPassword2!", keepTFA: false);

            Assert.False((await Client.GetByHrefAsync<UserInfo>(user.Href)).TwoFactorEnabled);
        }

        [Fact]
        public async Task A_user_with_a_person_registers_a_device_again_by_its_token_and_by_its_ARN_and_removes_it()
        {
            var appKey = Unique("mobile");
            var mobileApp = (MobileAppInfo)await Client.AddAppAsync(Root, new MobileAppInfo { CommonName = appKey, ApiKey = appKey });
            await Client.AddMobilePlatformAppAsync(mobileApp, new MobilePlatformAppInfo { CommonName = "Android", Platform = "GCM", AmazonResourceName = "arn:aws:sns:us-east-1:000000000000:app/GCM/" + appKey });
            var (user, _, mo) = await AddUserWithPersonAsync("Mo");
            await Client.AddUserToGroupAsync(user, (await Client.GetGroupsAsync(Root)).Single(x => x.CommonName == "Administrators"));

            // As the mobile app registers its device, again by its token alone, then with the ARN it was given.
            var request = new MobilePlatformAppEndpointRegisterRequest { MobileAppKey = appKey, Platform = "GCM", DeviceName = "Phone", DeviceToken = Unique("token") };
            var arn = await mo.RegisterMobileAppEndpoint(Root, request);
            Assert.Equal(arn, await mo.RegisterMobileAppEndpoint(Root, request));
            request.AmazonResourceName = arn;
            Assert.Equal(arn, await mo.RegisterMobileAppEndpoint(Root, request));

            // One record: the first removal finds it, the second none.
            await mo.DeleteMobilePlatformEndpointAsync(Root, arn);
            var second = await Assert.ThrowsAsync<FailedOutcomeException>(() => mo.DeleteMobilePlatformEndpointAsync(Root, arn));
            Assert.Equal(System.Net.HttpStatusCode.NotFound, second.HttpStatus);
        }

        [Fact]
        public async Task A_device_whose_endpoint_SNS_refuses_to_create_is_refused()
        {
            // A platform app recorded without its SNS ARN: SNS refuses to create an endpoint for it.
            var appKey = Unique("mobile");
            var mobileApp = (MobileAppInfo)await Client.AddAppAsync(Root, new MobileAppInfo { CommonName = appKey, ApiKey = appKey });
            await Client.AddMobilePlatformAppAsync(mobileApp, new MobilePlatformAppInfo { CommonName = "Android", Platform = "GCM" });
            var (user, _, ari) = await AddUserWithPersonAsync("Ari");
            await Client.AddUserToGroupAsync(user, (await Client.GetGroupsAsync(Root)).Single(x => x.CommonName == "Administrators"));

            var request = new MobilePlatformAppEndpointRegisterRequest { MobileAppKey = appKey, Platform = "GCM", DeviceName = "Phone", DeviceToken = Unique("token") };
            var refused = await Assert.ThrowsAsync<Flurl.Http.FlurlHttpException>(() => ari.RegisterMobileAppEndpoint(Root, request));
            Assert.Equal(System.Net.HttpStatusCode.BadRequest, refused.Call.HttpStatus);
        }
    }
}
