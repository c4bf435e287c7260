// Stands in for Microsoft.AspNet.SignalR.Redis (SignalR's Redis scale-out, not served): UseRedis keeps the
// configuration in the resolver. No Redis server is here, so messages stay within this one server process.
using System;

namespace Microsoft.AspNet.SignalR
{
    public class RedisScaleoutConfiguration
    {
        public RedisScaleoutConfiguration(string server, int port, string password, string eventKey)
        {
            Server = server;
            Port = port;
            Password = password;
            EventKey = eventKey;
        }

        public string Server { get; }
        public int Port { get; }
        public string Password { get; }
        public string EventKey { get; }
    }

    public static class DependencyResolverExtensions
    {
        public static IDependencyResolver UseRedis(this IDependencyResolver resolver, RedisScaleoutConfiguration configuration)
        {
            resolver.Register(typeof(RedisScaleoutConfiguration), () => configuration);
            return resolver;
        }
    }
}
