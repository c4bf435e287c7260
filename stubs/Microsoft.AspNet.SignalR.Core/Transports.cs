// Stands in for Microsoft.AspNet.SignalR.Core (the SignalR 2 server, not served): the /signalr endpoint speaking
// the SignalR 2 protocol to the .NET client (negotiate, connect/reconnect over serverSentEvents or longPolling,
// start, send = hub method invocation, poll, abort, ping), with one message queue per connection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.Owin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR.Transports
{
    sealed class Connection
    {
        static readonly ConcurrentDictionary<string, Connection> Connections = new ConcurrentDictionary<string, Connection>();
        static readonly JsonSerializer Serializer = new JsonSerializer();

        readonly object _lock = new object();
        readonly List<KeyValuePair<long, JToken>> _messages = new List<KeyValuePair<long, JToken>>();
        TaskCompletionSource<bool> _signal = NewSignal();
        long _lastId;
        int _activeTransports;

        Connection(string id)
        {
            Id = id;
        }

        public static IEnumerable<Connection> All => Connections.Values;
        public static Connection Find(string id) => id != null && Connections.TryGetValue(id, out var c) ? c : null;
        public static Connection GetOrAdd(string id) => Connections.GetOrAdd(id, key => new Connection(key));

        public string Id { get; }
        // Hub name (lower case) -> the name as the client gave it, used in messages back to it.
        public ConcurrentDictionary<string, string> Hubs { get; } = new ConcurrentDictionary<string, string>();
        public IRequest LastRequest { get; set; }
        public DateTime LastSeen { get; private set; } = DateTime.UtcNow;
        public bool Closed { get; private set; }
        public bool Idle => Volatile.Read(ref _activeTransports) == 0;

        public bool HasHub(string hubName) => Hubs.ContainsKey(hubName.ToLowerInvariant());

        public void SendInvocation(string hubName, string method, object[] args)
        {
            var message = new JObject
            {
                ["H"] = Hubs.TryGetValue(hubName.ToLowerInvariant(), out var clientName) ? clientName : hubName,
                ["M"] = method,
                ["A"] = new JArray(args.Select(a => a == null ? JValue.CreateNull() : JToken.FromObject(a, Serializer)))
            };
            lock (_lock)
            {
                _messages.Add(new KeyValuePair<long, JToken>(++_lastId, message));
                Wake();
            }
        }

        // Messages after the cursor, waiting up to timeout for one; the cursor returned covers them.
        public async Task<KeyValuePair<long, JToken[]>> Receive(long after, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                Task signal;
                lock (_lock)
                {
                    var pending = _messages.Where(m => m.Key > after).ToList();
                    if (pending.Count > 0)
                        return new KeyValuePair<long, JToken[]>(pending.Last().Key, pending.Select(m => m.Value).ToArray());
                    if (after > _lastId)
                        after = _lastId;
                    signal = _signal.Task;
                }
                var left = deadline - DateTime.UtcNow;
                if (Closed || left <= TimeSpan.Zero)
                    return new KeyValuePair<long, JToken[]>(after, new JToken[0]);
                await Task.WhenAny(signal, Task.Delay(left));
            }
        }

        // The client has what came up to the cursor: drop it.
        public void Acknowledge(long cursor)
        {
            lock (_lock)
                _messages.RemoveAll(m => m.Key <= cursor);
        }

        public void BeginTransport()
        {
            Interlocked.Increment(ref _activeTransports);
            LastSeen = DateTime.UtcNow;
        }

        public void EndTransport()
        {
            LastSeen = DateTime.UtcNow;
            Interlocked.Decrement(ref _activeTransports);
        }

        public bool Close()
        {
            lock (_lock)
            {
                if (Closed) return false;
                Closed = true;
                Wake();
            }
            return Connections.TryRemove(Id, out _);
        }

        void Wake()
        {
            _signal.TrySetResult(true);
            _signal = NewSignal();
        }

        static TaskCompletionSource<bool> NewSignal() => new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    sealed class OwinSignalRRequest : IRequest, INameValueCollection
    {
        readonly IReadableStringCollection _query;

        public OwinSignalRRequest(IOwinContext context)
        {
            _query = context.Request.Query;
            User = context.Request.User;
        }

        public INameValueCollection QueryString => this;
        public IPrincipal User { get; }
        public string this[string key] => _query.Get(key);

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() =>
            _query.Select(p => new KeyValuePair<string, string>(p.Key, string.Join(",", p.Value))).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class SignalRMiddleware : OwinMiddleware
    {
        static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(10);
        static readonly TimeSpan KeepAliveTimeout = TimeSpan.FromSeconds(20);
        static readonly TimeSpan DisconnectTimeout = TimeSpan.FromSeconds(30);
        static readonly TimeSpan ConnectionTimeout = TimeSpan.FromSeconds(110);
        static readonly JsonSerializer Serializer = new JsonSerializer();

        readonly PathString _path;
        readonly HubConfiguration _configuration;
        readonly Timer _sweeper;

        public SignalRMiddleware(OwinMiddleware next, string path, HubConfiguration configuration) : base(next)
        {
            _path = new PathString(path);
            _configuration = configuration ?? new HubConfiguration();
            _sweeper = new Timer(_ => Sweep(), null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
        }

        public override async Task Invoke(IOwinContext context)
        {
            if (!context.Request.Path.StartsWithSegments(_path, out var rest))
            {
                await Next.Invoke(context);
                return;
            }

            var parameters = context.Request.Query.ToDictionary(p => p.Key, p => p.Value.LastOrDefault(), StringComparer.OrdinalIgnoreCase);
            if (string.Equals(context.Request.Method, "POST", StringComparison.OrdinalIgnoreCase))
                foreach (var field in await context.Request.ReadFormAsync())
                    parameters[field.Key] = field.Value.LastOrDefault();
            parameters.TryGetValue("transport", out var transport);
            parameters.TryGetValue("connectionToken", out var token);

            switch ((rest.Value ?? string.Empty).TrimEnd('/').ToLowerInvariant())
            {
                case "/negotiate":
                    await Negotiate(context, parameters);
                    break;
                case "/connect":
                case "/reconnect":
                    var reconnect = rest.Value.TrimEnd('/').EndsWith("reconnect", StringComparison.OrdinalIgnoreCase);
                    var connection = Open(context, token, parameters, out var error);
                    if (connection == null)
                        await WriteJson(context, new JObject { ["Error"] = error }, 400);
                    else if (transport == "serverSentEvents")
                        await ServerSentEvents(context, connection, reconnect, parameters);
                    else if (transport == "longPolling")
                        await LongPolling(context, connection, reconnect ? "reconnect" : "connect", parameters);
                    else
                        await WriteJson(context, new JObject { ["Error"] = $"Transport '{transport}' is not supported." }, 400);
                    break;
                case "/start":
                    await WriteJson(context, new JObject { ["Response"] = "started" });
                    break;
                case "/poll":
                    var polled = Connection.Find(token);
                    if (polled == null)
                        await WriteJson(context, new JObject { ["C"] = "0", ["D"] = 1, ["M"] = new JArray() });
                    else
                        await LongPolling(context, polled, "poll", parameters);
                    break;
                case "/send":
                    await WriteJson(context, await Send(context, Connection.Find(token), parameters.TryGetValue("data", out var data) ? data : null));
                    break;
                case "/abort":
                    var aborted = Connection.Find(token);
                    if (aborted != null && aborted.Close())
                        await RunOnHubs(aborted, new OwinSignalRRequest(context), hub => hub.OnDisconnected(true));
                    context.Response.StatusCode = 200;
                    break;
                case "/ping":
                    await WriteJson(context, new JObject { ["Response"] = "pong" });
                    break;
                default:
                    context.Response.StatusCode = 404;
                    break;
            }
        }

        async Task Negotiate(IOwinContext context, IDictionary<string, string> parameters)
        {
            var unknown = HubNames(parameters).FirstOrDefault(n => HubTypes.Find(n) == null);
            if (unknown != null)
            {
                await WriteJson(context, new JObject { ["Error"] = $"'{unknown}' Hub could not be resolved." }, 500);
                return;
            }
            var id = Guid.NewGuid().ToString();
            await WriteJson(context, new JObject
            {
                ["Url"] = context.Request.PathBase.Value + _path.Value,
                ["ConnectionToken"] = id,
                ["ConnectionId"] = id,
                ["KeepAliveTimeout"] = KeepAliveTimeout.TotalSeconds,
                ["DisconnectTimeout"] = DisconnectTimeout.TotalSeconds,
                ["ConnectionTimeout"] = ConnectionTimeout.TotalSeconds,
                ["TryWebSockets"] = false,
                ["ProtocolVersion"] = parameters.TryGetValue("clientProtocol", out var version) && !string.IsNullOrEmpty(version) ? version : "1.4",
                ["TransportConnectTimeout"] = 5.0,
                ["LongPollDelay"] = 0.0
            });
        }

        static IEnumerable<string> HubNames(IDictionary<string, string> parameters)
        {
            if (!parameters.TryGetValue("connectionData", out var data) || string.IsNullOrEmpty(data))
                return Enumerable.Empty<string>();
            return JArray.Parse(data).OfType<JObject>()
                .Select(o => (string)o.Properties().FirstOrDefault(p => p.Name.Equals("name", StringComparison.OrdinalIgnoreCase))?.Value)
                .Where(n => !string.IsNullOrEmpty(n))
                .ToList();
        }

        Connection Open(IOwinContext context, string token, IDictionary<string, string> parameters, out string error)
        {
            error = null;
            if (!Guid.TryParse(token, out _))
            {
                error = "The connection id is in the incorrect format.";
                return null;
            }
            var connection = Connection.GetOrAdd(token);
            foreach (var name in HubNames(parameters))
            {
                var hubType = HubTypes.Find(name);
                if (hubType == null)
                {
                    error = $"'{name}' Hub could not be resolved.";
                    return null;
                }
                connection.Hubs[HubTypes.NameOf(hubType).ToLowerInvariant()] = name;
            }
            connection.LastRequest = new OwinSignalRRequest(context);
            return connection;
        }

        static long Cursor(IDictionary<string, string> parameters) =>
            parameters.TryGetValue("messageId", out var id) && long.TryParse(id, out var cursor) ? cursor : 0;

        async Task ServerSentEvents(IOwinContext context, Connection connection, bool reconnect, IDictionary<string, string> parameters)
        {
            var response = context.Response;
            response.ContentType = "text/event-stream";
            response.Headers.Set("Cache-Control", "no-cache");
            var cursor = Cursor(parameters);
            var request = new OwinSignalRRequest(context);
            connection.BeginTransport();
            try
            {
                await RunOnHubs(connection, request, hub => reconnect ? hub.OnReconnected() : hub.OnConnected());
                if (reconnect)
                {
                    await WriteEvent(response, null, "{}");
                }
                else
                {
                    var initialized = Persistent(cursor, new JToken[0]);
                    initialized["S"] = 1;
                    await WriteEvent(response, null, "initialized");
                    await WriteEvent(response, null, initialized.ToString(Formatting.None));
                }
                while (!connection.Closed && !context.Request.CallCancelled.IsCancellationRequested)
                {
                    var received = await connection.Receive(cursor, KeepAlive);
                    if (received.Value.Length == 0)
                    {
                        await WriteEvent(response, null, "{}");
                        continue;
                    }
                    await WriteEvent(response, received.Key.ToString(), Persistent(received.Key, received.Value).ToString(Formatting.None));
                    cursor = received.Key;
                    connection.Acknowledge(cursor);
                }
            }
            catch (Exception)
            {
                // the client went away; it reconnects within the disconnect timeout or is dropped
            }
            finally
            {
                connection.EndTransport();
            }
        }

        static async Task WriteEvent(IOwinResponse response, string id, string data)
        {
            var text = (id != null ? $"id: {id}\n" : string.Empty) + $"data: {data}\n\n";
            var bytes = Encoding.UTF8.GetBytes(text);
            await response.Body.WriteAsync(bytes, 0, bytes.Length);
            await response.Body.FlushAsync();
        }

        async Task LongPolling(IOwinContext context, Connection connection, string action, IDictionary<string, string> parameters)
        {
            var request = new OwinSignalRRequest(context);
            var cursor = Cursor(parameters);
            connection.BeginTransport();
            try
            {
                if (action == "connect")
                {
                    await RunOnHubs(connection, request, hub => hub.OnConnected());
                    var initialized = Persistent(cursor, new JToken[0]);
                    initialized["S"] = 1;
                    await WriteJson(context, initialized);
                    return;
                }
                if (action == "reconnect")
                    await RunOnHubs(connection, request, hub => hub.OnReconnected());
                connection.Acknowledge(cursor);
                var received = await connection.Receive(cursor, ConnectionTimeout);
                await WriteJson(context, Persistent(received.Key, received.Value));
            }
            finally
            {
                connection.EndTransport();
            }
        }

        static JObject Persistent(long cursor, JToken[] messages) =>
            new JObject { ["C"] = cursor.ToString(), ["M"] = new JArray(messages.Cast<object>().ToArray()) };

        // Invokes a hub method for the data {"H": hub, "M": method, "A": [args], "I": id}; answers {"I", "R"} or {"I", "E"}.
        async Task<JObject> Send(IOwinContext context, Connection connection, string data)
        {
            var invocation = JObject.Parse(data ?? "{}");
            var hubName = (string)invocation["H"];
            var methodName = (string)invocation["M"];
            var args = invocation["A"] as JArray ?? new JArray();
            var answer = new JObject { ["I"] = invocation["I"] };

            var hubType = hubName == null ? null : HubTypes.Find(hubName);
            var method = hubType?.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.DeclaringType != typeof(Hub) && m.DeclaringType != typeof(object) && !m.IsSpecialName &&
                                     string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Count);
            if (connection == null)
            {
                answer["E"] = "The connection is not started.";
                return answer;
            }
            if (method == null)
            {
                answer["E"] = hubType == null ? $"'{hubName}' Hub could not be resolved." : $"'{methodName}' method could not be resolved.";
                return answer;
            }

            var request = new OwinSignalRRequest(context);
            var authorize = (AuthorizeAttribute)Attribute.GetCustomAttribute(method, typeof(AuthorizeAttribute)) ??
                            (AuthorizeAttribute)Attribute.GetCustomAttribute(hubType, typeof(AuthorizeAttribute));
            if (authorize != null && !authorize.UserAuthorized(request.User))
            {
                answer["E"] = $"Caller is not authorized to invoke the {method.Name} method on {HubTypes.NameOf(hubType)}.";
                return answer;
            }

            try
            {
                var hub = (Hub)Activator.CreateInstance(hubType);
                hub.Context = new HubCallerContext(request, connection.Id);
                var parameters = method.GetParameters();
                var values = parameters.Select((p, i) => args[i].ToObject(p.ParameterType, Serializer)).ToArray();
                var result = method.Invoke(hub, values);
                if (result is Task task)
                {
                    await task;
                    var returnType = method.ReturnType;
                    result = returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>)
                        ? returnType.GetProperty("Result").GetValue(task)
                        : null;
                    if (result == null && !returnType.IsGenericType)
                        return answer;
                }
                else if (method.ReturnType == typeof(void))
                {
                    return answer;
                }
                answer["R"] = result == null ? JValue.CreateNull() : JToken.FromObject(result, Serializer);
            }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                answer["E"] = _configuration.EnableDetailedErrors ? inner.Message : $"There was an error invoking Hub method '{hubName}.{methodName}'.";
            }
            return answer;
        }

        static async Task RunOnHubs(Connection connection, IRequest request, Func<Hub, Task> call)
        {
            foreach (var name in connection.Hubs.Keys)
            {
                var hubType = HubTypes.Find(name);
                if (hubType == null)
                    continue;
                try
                {
                    var hub = (Hub)Activator.CreateInstance(hubType);
                    hub.Context = new HubCallerContext(request, connection.Id);
                    await call(hub);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"SignalR: hub {name} failed for connection {connection.Id}: {e}");
                }
            }
        }

        // Connections no transport has served for the disconnect timeout are dropped, with OnDisconnected(false).
        void Sweep()
        {
            foreach (var connection in Connection.All.ToList())
            {
                if (connection.Idle && DateTime.UtcNow - connection.LastSeen > DisconnectTimeout && connection.Close())
                    RunOnHubs(connection, connection.LastRequest, hub => hub.OnDisconnected(false)).Wait();
            }
        }

        static Task WriteJson(IOwinContext context, JToken json, int status = 200)
        {
            var bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=UTF-8";
            context.Response.Headers.Set("Cache-Control", "no-cache");
            context.Response.Headers.Set("Content-Length", bytes.Length.ToString());
            return context.Response.WriteAsync(bytes);
        }
    }
}
