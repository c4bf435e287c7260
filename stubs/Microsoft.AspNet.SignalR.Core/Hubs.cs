// Stands in for Microsoft.AspNet.SignalR.Core (the SignalR 2 server, not served): the hub types the server
// uses (Hub, HubCallerContext, GlobalHost, IHubContext, [Authorize], HubConfiguration) and MapSignalR.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;
using Microsoft.AspNet.SignalR.Transports;

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub
    {
        public HubCallerContext Context { get; set; }

        public virtual Task OnConnected() => Task.FromResult(0);

        public virtual Task OnDisconnected(bool stopCalled) => Task.FromResult(0);

        public virtual Task OnReconnected() => Task.FromResult(0);
    }

    public class HubCallerContext
    {
        public HubCallerContext(IRequest request, string connectionId)
        {
            Request = request;
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; }
        public IRequest Request { get; }
        public IPrincipal User => Request.User;
    }

    public interface IRequest
    {
        INameValueCollection QueryString { get; }
        IPrincipal User { get; }
    }

    public interface INameValueCollection : IEnumerable<KeyValuePair<string, string>>
    {
        string this[string key] { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class AuthorizeAttribute : Attribute
    {
        public virtual bool UserAuthorized(IPrincipal user) => user?.Identity != null && user.Identity.IsAuthenticated;
    }

    public class HubConfiguration
    {
        public bool EnableDetailedErrors { get; set; }
        public IDependencyResolver Resolver { get; set; } = GlobalHost.DependencyResolver;
    }

    public interface IDependencyResolver
    {
        object GetService(Type serviceType);
        void Register(Type serviceType, Func<object> activator);
    }

    public class DefaultDependencyResolver : IDependencyResolver
    {
        readonly ConcurrentDictionary<Type, Func<object>> _services = new ConcurrentDictionary<Type, Func<object>>();

        public object GetService(Type serviceType) => _services.TryGetValue(serviceType, out var activator) ? activator() : null;

        public void Register(Type serviceType, Func<object> activator) => _services[serviceType] = activator;
    }

    public static class GlobalHost
    {
        public static IDependencyResolver DependencyResolver { get; } = new DefaultDependencyResolver();
        public static IConnectionManager ConnectionManager { get; } = new ConnectionManager();
    }

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHubConnectionContext<T>
    {
        T All { get; }
        T Client(string connectionId);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName)
        {
            HubName = hubName;
        }

        public string HubName { get; }
    }

    // Calls on it become messages {"H": hub, "M": method, "A": args} for the connections it names.
    sealed class ClientProxy : DynamicObject
    {
        readonly string _hubName;
        readonly Func<IEnumerable<Connection>> _targets;

        public ClientProxy(string hubName, Func<IEnumerable<Connection>> targets)
        {
            _hubName = hubName;
            _targets = targets;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            foreach (var connection in _targets())
                connection.SendInvocation(_hubName, binder.Name, args);
            result = Task.FromResult(0);
            return true;
        }
    }

    sealed class HubContext : IHubContext
    {
        public HubContext(string hubName)
        {
            Clients = new HubConnectionContext(hubName);
        }

        public IHubConnectionContext<dynamic> Clients { get; }
    }

    sealed class HubConnectionContext : IHubConnectionContext<object>
    {
        readonly string _hubName;

        public HubConnectionContext(string hubName)
        {
            _hubName = hubName;
        }

        public object All => new ClientProxy(_hubName, () => Connection.All.Where(c => c.HasHub(_hubName)));

        public object Client(string connectionId) =>
            new ClientProxy(_hubName, () => Connection.Find(connectionId) is Connection c && c.HasHub(_hubName) ? new[] { c } : new Connection[0]);
    }

    static class HubTypes
    {
        public static string NameOf(Type hubType) =>
            ((HubNameAttribute)Attribute.GetCustomAttribute(hubType, typeof(HubNameAttribute)))?.HubName ?? hubType.Name;

        static readonly ConcurrentDictionary<string, Type> Found =
            new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        // Hub classes of every loaded assembly, by name (case-insensitive); a hub once found is kept.
        public static Type Find(string name)
        {
            if (Found.TryGetValue(name, out var type)) return type;
            type = Scan(name);
            if (type != null) Found[name] = type;
            return type;
        }

        static Type Scan(string name) =>
            AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                })
                .FirstOrDefault(t => typeof(Hub).IsAssignableFrom(t) && !t.IsAbstract && string.Equals(NameOf(t), name, StringComparison.OrdinalIgnoreCase));
    }
}

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : Hub;
    }

    sealed class ConnectionManager : IConnectionManager
    {
        public IHubContext GetHubContext<T>() where T : Hub => new HubContext(HubTypes.NameOf(typeof(T)));
    }
}

namespace Owin
{
    public static class OwinExtensions
    {
        // Serves SignalR's hub endpoint under /signalr.
        public static IAppBuilder MapSignalR(this IAppBuilder builder, HubConfiguration configuration) =>
            builder.Use(typeof(SignalRMiddleware), "/signalr", configuration);
    }
}
