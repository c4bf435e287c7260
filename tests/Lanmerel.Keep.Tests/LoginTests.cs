using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Wrapper;
using Xunit;

namespace Lanmerel.Keep.Tests
{
    [Collection(KeepServerFixture.Collection)]
    public class LoginTests
    {
        readonly KeepServerFixture _server;

        public LoginTests(KeepServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task Service_account_logs_in_to_the_root_instance_and_refreshes_its_token()
        {
            var client = new Client(_server.BaseAddress);

            var login = await client.LoginAsync(_server.RootInstance, _server.ServiceAccount, _server.Password);
            Assert.True(login.Item1, login.Item2 + " " + login.Item3);
            var first = client.TokenResponse.access_token;

            await client.RefreshAsync();

            Assert.NotEqual(first, client.TokenResponse.access_token);
            var instance = await client.GetCurrentInstanceAsync();
            Assert.Equal(_server.RootInstance, instance.FullyQualifiedDomainName);
        }

        [Fact]
        public async Task Wrong_password_is_refused()
        {
            var client = new Client(_server.BaseAddress);

            var login = await client.LoginAsync(_server.RootInstance, _server.ServiceAccount, "not the password");

            Assert.False(login.Item1);
            Assert.Equal("invalid_grant", login.Item2);
            Assert.Null(client.TokenResponse);
        }

        [Fact]
        public async Task Sysinfo_answers_without_a_token()
        {
            var info = await new Client(_server.BaseAddress).GetSysInfo();

            Assert.Equal("localserver", info.ServerId);
        }
    }
}
