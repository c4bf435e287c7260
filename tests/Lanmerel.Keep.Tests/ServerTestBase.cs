using System;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Xunit;

namespace Lanmerel.Keep.Tests
{
    /// <summary>
    /// A test class of the running server: a client logged in as the service account, and the root instance.
    /// </summary>
    [Collection(KeepServerFixture.Collection)]
    public abstract class ServerTestBase : IAsyncLifetime
    {
        protected readonly KeepServerFixture Server;
        protected Client Client;
        protected InstanceInfo Root;

        protected ServerTestBase(KeepServerFixture server)
        {
            Server = server;
        }

        public async Task InitializeAsync()
        {
            (Client, Root) = await Server.LoginAsync();
        }

        public Task DisposeAsync() => Task.CompletedTask;

        protected static string Unique(string name) => name + Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>
        /// Polls until the condition holds; false after the timeout.
        /// </summary>
        protected static async Task<bool> Eventually(Func<Task<bool>> condition, TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            do
            {
                if (await condition()) return true;
                await Task.Delay(200);
            } while (DateTime.UtcNow < until);
            return false;
        }
    }
}
