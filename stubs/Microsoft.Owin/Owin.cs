// Stands in for Microsoft.Owin (Katana's helper types, not served): the OWIN context, request and response over
// the environment dictionary, PathString, form and query reading, OwinMiddleware and the AppBuilder that
// composes the pipeline.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public struct PathString : IEquatable<PathString>
    {
        public static readonly PathString Empty = new PathString(string.Empty);

        public PathString(string value)
        {
            if (!string.IsNullOrEmpty(value) && value[0] != '/')
                throw new ArgumentException("The path in 'value' must start with '/'.", nameof(value));
            Value = value;
        }

        public string Value { get; }
        public bool HasValue => !string.IsNullOrEmpty(Value);

        public bool StartsWithSegments(PathString other, out PathString remaining)
        {
            var value = Value ?? string.Empty;
            var otherValue = other.Value ?? string.Empty;
            if (value.StartsWith(otherValue, StringComparison.OrdinalIgnoreCase) &&
                (value.Length == otherValue.Length || value[otherValue.Length] == '/'))
            {
                remaining = new PathString(value.Substring(otherValue.Length));
                return true;
            }
            remaining = Empty;
            return false;
        }

        public bool Equals(PathString other) => string.Equals(Value ?? "", other.Value ?? "", StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is PathString p && Equals(p);
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Value ?? "");
        public static bool operator ==(PathString a, PathString b) => a.Equals(b);
        public static bool operator !=(PathString a, PathString b) => !a.Equals(b);
        public override string ToString() => Value ?? string.Empty;
    }

    public interface IReadableStringCollection : IEnumerable<KeyValuePair<string, string[]>>
    {
        string this[string key] { get; }
        string Get(string key);
        IList<string> GetValues(string key);
    }

    public interface IFormCollection : IReadableStringCollection { }

    public class ReadableStringCollection : IReadableStringCollection
    {
        readonly IDictionary<string, string[]> _store;

        public ReadableStringCollection(IDictionary<string, string[]> store)
        {
            _store = store;
        }

        public string this[string key] => Get(key);
        public string Get(string key) => _store.TryGetValue(key, out var values) ? string.Join(",", values) : null;
        public IList<string> GetValues(string key) => _store.TryGetValue(key, out var values) ? values.ToList() : null;
        public IEnumerator<KeyValuePair<string, string[]>> GetEnumerator() => _store.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // Parses "a=1&b=2" (form or query string encoding).
        internal static Dictionary<string, string[]> Parse(string text)
        {
            var lists = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (text ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                var key = Decode(eq < 0 ? pair : pair.Substring(0, eq));
                var value = eq < 0 ? string.Empty : Decode(pair.Substring(eq + 1));
                if (!lists.TryGetValue(key, out var list))
                    lists[key] = list = new List<string>();
                list.Add(value);
            }
            return lists.ToDictionary(x => x.Key, x => x.Value.ToArray(), StringComparer.OrdinalIgnoreCase);
        }

        static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
    }

    public class FormCollection : ReadableStringCollection, IFormCollection
    {
        public FormCollection(IDictionary<string, string[]> store) : base(store) { }
    }

    public interface IHeaderDictionary : IDictionary<string, string[]>
    {
        string Get(string key);
        IList<string> GetValues(string key);
        void Set(string key, string value);
    }

    public class HeaderDictionary : IHeaderDictionary
    {
        readonly IDictionary<string, string[]> _store;

        public HeaderDictionary(IDictionary<string, string[]> store)
        {
            _store = store;
        }

        public string Get(string key) => _store.TryGetValue(key, out var values) ? string.Join(",", values) : null;
        public IList<string> GetValues(string key) => _store.TryGetValue(key, out var values) ? values.ToList() : null;
        public void Set(string key, string value) => _store[key] = new[] { value };

        public string[] this[string key] { get => _store[key]; set => _store[key] = value; }
        public ICollection<string> Keys => _store.Keys;
        public ICollection<string[]> Values => _store.Values;
        public int Count => _store.Count;
        public bool IsReadOnly => _store.IsReadOnly;
        public void Add(string key, string[] value) => _store.Add(key, value);
        public void Add(KeyValuePair<string, string[]> item) => _store.Add(item);
        public void Clear() => _store.Clear();
        public bool Contains(KeyValuePair<string, string[]> item) => _store.Contains(item);
        public bool ContainsKey(string key) => _store.ContainsKey(key);
        public void CopyTo(KeyValuePair<string, string[]>[] array, int arrayIndex) => _store.CopyTo(array, arrayIndex);
        public bool Remove(string key) => _store.Remove(key);
        public bool Remove(KeyValuePair<string, string[]> item) => _store.Remove(item);
        public bool TryGetValue(string key, out string[] value) => _store.TryGetValue(key, out value);
        public IEnumerator<KeyValuePair<string, string[]>> GetEnumerator() => _store.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IOwinContext
    {
        IDictionary<string, object> Environment { get; }
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
        T Get<T>(string key);
        IOwinContext Set<T>(string key, T value);
    }

    public interface IOwinRequest
    {
        IDictionary<string, object> Environment { get; }
        string Method { get; }
        string Scheme { get; }
        bool IsSecure { get; }
        PathString PathBase { get; }
        PathString Path { get; }
        string QueryString { get; }
        IReadableStringCollection Query { get; }
        Uri Uri { get; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; }
        IPrincipal User { get; set; }
        CancellationToken CallCancelled { get; }
        Task<IFormCollection> ReadFormAsync();
        T Get<T>(string key);
    }

    public interface IOwinResponse
    {
        IDictionary<string, object> Environment { get; }
        int StatusCode { get; set; }
        string ReasonPhrase { get; set; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; }
        string ContentType { get; set; }
        Task WriteAsync(byte[] data, CancellationToken cancellationToken = default(CancellationToken));
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext(IDictionary<string, object> environment)
        {
            Environment = environment;
            Request = new OwinRequest(environment);
            Response = new OwinResponse(environment);
        }

        public IDictionary<string, object> Environment { get; }
        public IOwinRequest Request { get; }
        public IOwinResponse Response { get; }
        public T Get<T>(string key) => Environment.TryGetValue(key, out var value) && value is T t ? t : default(T);

        public IOwinContext Set<T>(string key, T value)
        {
            Environment[key] = value;
            return this;
        }
    }

    public class OwinRequest : IOwinRequest
    {
        const string FormKey = "Microsoft.Owin.Form#collection";

        public OwinRequest(IDictionary<string, object> environment)
        {
            Environment = environment;
        }

        public IDictionary<string, object> Environment { get; }
        public string Method => Get<string>("owin.RequestMethod");
        public string Scheme => Get<string>("owin.RequestScheme");
        public bool IsSecure => string.Equals(Scheme, "https", StringComparison.OrdinalIgnoreCase);
        public PathString PathBase => new PathString(Get<string>("owin.RequestPathBase"));
        public PathString Path => new PathString(Get<string>("owin.RequestPath"));
        public string QueryString => Get<string>("owin.RequestQueryString");
        public IReadableStringCollection Query => new ReadableStringCollection(ReadableStringCollection.Parse(QueryString));
        public IHeaderDictionary Headers => new HeaderDictionary(Get<IDictionary<string, string[]>>("owin.RequestHeaders"));
        public Stream Body => Get<Stream>("owin.RequestBody");
        public IPrincipal User { get => Get<IPrincipal>("server.User"); set => Environment["server.User"] = value; }
        public CancellationToken CallCancelled => Get<CancellationToken>("owin.CallCancelled");

        public Uri Uri
        {
            get
            {
                var query = string.IsNullOrEmpty(QueryString) ? string.Empty : "?" + QueryString;
                return new Uri($"{Scheme}://{Headers.Get("Host")}{PathBase}{Path}{query}");
            }
        }

        public T Get<T>(string key) => Environment.TryGetValue(key, out var value) && value is T t ? t : default(T);

        // Reads the url-encoded body once and keeps it in the environment for later readers.
        public async Task<IFormCollection> ReadFormAsync()
        {
            if (Get<IFormCollection>(FormKey) is IFormCollection form)
                return form;
            string text;
            using (var reader = new StreamReader(Body ?? Stream.Null, Encoding.UTF8, true, 4096, leaveOpen: true))
                text = await reader.ReadToEndAsync();
            form = new FormCollection(ReadableStringCollection.Parse(text));
            Environment[FormKey] = form;
            return form;
        }
    }

    public class OwinResponse : IOwinResponse
    {
        public OwinResponse(IDictionary<string, object> environment)
        {
            Environment = environment;
        }

        public IDictionary<string, object> Environment { get; }
        public int StatusCode { get => Environment.TryGetValue("owin.ResponseStatusCode", out var v) && v is int i ? i : 200; set => Environment["owin.ResponseStatusCode"] = value; }
        public string ReasonPhrase { get => Environment.TryGetValue("owin.ResponseReasonPhrase", out var v) ? v as string : null; set => Environment["owin.ResponseReasonPhrase"] = value; }
        public IHeaderDictionary Headers => new HeaderDictionary((IDictionary<string, string[]>)Environment["owin.ResponseHeaders"]);
        public Stream Body => (Stream)Environment["owin.ResponseBody"];
        public string ContentType { get => Headers.Get("Content-Type"); set => Headers.Set("Content-Type", value); }

        public Task WriteAsync(byte[] data, CancellationToken cancellationToken = default(CancellationToken)) =>
            Body.WriteAsync(data, 0, data.Length, cancellationToken);
    }

    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; set; }

        public abstract Task Invoke(IOwinContext context);
    }
}

namespace Microsoft.Owin.Builder
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public class AppBuilder : IAppBuilder
    {
        readonly List<Tuple<object, object[]>> _middleware = new List<Tuple<object, object[]>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.Ordinal);

        public IAppBuilder Use(object middleware, params object[] args)
        {
            _middleware.Add(Tuple.Create(middleware, args ?? new object[0]));
            return this;
        }

        // Composes the middleware back to front; past the last one a request gets 404.
        public object Build(Type returnType)
        {
            AppFunc app = env =>
            {
                env["owin.ResponseStatusCode"] = 404;
                return Task.FromResult(0);
            };
            for (var i = _middleware.Count - 1; i >= 0; i--)
            {
                var (middleware, args) = (_middleware[i].Item1, _middleware[i].Item2);
                if (middleware is Func<AppFunc, AppFunc> func)
                {
                    app = func(app);
                }
                else if (middleware is Type type && typeof(OwinMiddleware).IsAssignableFrom(type))
                {
                    var instance = (OwinMiddleware)Activator.CreateInstance(type, new object[] { new AppFuncMiddleware(app) }.Concat(args).ToArray());
                    app = env => instance.Invoke(new OwinContext(env));
                }
                else
                {
                    throw new NotSupportedException($"Middleware of kind {middleware?.GetType().FullName} is not supported.");
                }
            }
            return app;
        }

        sealed class AppFuncMiddleware : OwinMiddleware
        {
            readonly AppFunc _app;

            public AppFuncMiddleware(AppFunc app) : base(null)
            {
                _app = app;
            }

            public override Task Invoke(IOwinContext context) => _app(context.Environment);
        }
    }
}
