// Stands in for Microsoft.Owin.Hosting with Microsoft.Owin.Host.HttpListener (Katana's self-host, not served):
// WebApp.Start runs a startup class's Configuration(IAppBuilder) and serves the pipeline it builds over
// System.Net.HttpListener, one OWIN environment per request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Owin.Builder;
using Owin;

namespace Microsoft.Owin.Hosting
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public static class WebApp
    {
        // Creates TStartup and calls its Configuration(IAppBuilder), then listens on url
        // (e.g. "http://127.0.0.1:8080/" or "http://+:8080/"). Dispose the result to stop.
        public static IDisposable Start<TStartup>(string url)
        {
            var startup = Activator.CreateInstance(typeof(TStartup));
            var configuration = typeof(TStartup).GetMethod("Configuration", BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(IAppBuilder) }, null)
                ?? throw new MissingMethodException(typeof(TStartup).FullName, "Configuration");
            return Start(url, app => configuration.Invoke(startup, new object[] { app }));
        }

        public static IDisposable Start(string url, Action<IAppBuilder> startup)
        {
            var builder = new AppBuilder();
            startup(builder);
            var app = (AppFunc)builder.Build(typeof(AppFunc));
            var server = new HttpListenerServer(url, app);
            server.Start();
            return server;
        }
    }

    sealed class HttpListenerServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly AppFunc _app;
        readonly CancellationTokenSource _stopping = new CancellationTokenSource();

        public HttpListenerServer(string url, AppFunc app)
        {
            _app = app;
            var uri = new Uri(url.Replace("://+", "://plus-host").Replace("://*", "://plus-host"));
            var host = uri.Host == "plus-host" || uri.Host == "0.0.0.0" ? "+" : uri.Host;
            _listener.Prefixes.Add($"{uri.Scheme}://{host}:{uri.Port}{uri.AbsolutePath.TrimEnd('/')}/");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        async Task AcceptLoop()
        {
            while (!_stopping.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (_stopping.IsCancellationRequested || !_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                var _ = Task.Run(() => Serve(context));
            }
        }

        async Task Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var requestHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (var key in request.Headers.AllKeys)
                requestHeaders[key] = request.Headers.GetValues(key);
            var responseHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            var env = new Dictionary<string, object>(StringComparer.Ordinal);
            var body = new ResponseStream(response.OutputStream, () => SendHeaders(env, responseHeaders, response, false));
            var query = request.Url.Query;
            var requestBody = new MemoryStream();

            env["owin.Version"] = "1.0";
            env["owin.CallCancelled"] = _stopping.Token;
            env["owin.RequestProtocol"] = "HTTP/" + request.ProtocolVersion.ToString(2);
            env["owin.RequestMethod"] = request.HttpMethod;
            env["owin.RequestScheme"] = request.Url.Scheme;
            env["owin.RequestPathBase"] = string.Empty;
            env["owin.RequestPath"] = Uri.UnescapeDataString(request.Url.AbsolutePath);
            env["owin.RequestQueryString"] = query.StartsWith("?") ? query.Substring(1) : query;
            env["owin.RequestHeaders"] = requestHeaders;
            env["owin.RequestBody"] = requestBody;
            env["owin.ResponseHeaders"] = responseHeaders;
            env["owin.ResponseBody"] = body;
            env["server.RemoteIpAddress"] = request.RemoteEndPoint?.Address.ToString();
            env["server.RemotePort"] = request.RemoteEndPoint?.Port.ToString();
            env["server.LocalIpAddress"] = request.LocalEndPoint?.Address.ToString();
            env["server.LocalPort"] = request.LocalEndPoint?.Port.ToString();
            env["server.IsLocal"] = request.IsLocal;

            try
            {
                // The whole body is read before the response is closed: Web API disposes the body it is handed,
                // and bytes left unread would be taken as the next request on the connection.
                await request.InputStream.CopyToAsync(requestBody);
                requestBody.Position = 0;
                await _app(env);
                if (!body.Started)
                    SendHeaders(env, responseHeaders, response, true);
            }
            catch (Exception e)
            {
                if (!body.Started)
                {
                    responseHeaders.Clear();
                    env["owin.ResponseStatusCode"] = 500;
                    env["owin.ResponseReasonPhrase"] = "Internal Server Error";
                    Console.Error.WriteLine(e);
                    SendHeaders(env, responseHeaders, response, true);
                }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { /* the client went away */ }
            }
        }

        static void SendHeaders(IDictionary<string, object> env, IDictionary<string, string[]> headers, HttpListenerResponse response, bool noBody)
        {
            response.StatusCode = env.TryGetValue("owin.ResponseStatusCode", out var status) && status is int code ? code : 200;
            if (env.TryGetValue("owin.ResponseReasonPhrase", out var reason) && reason is string phrase && phrase.Length > 0)
                response.StatusDescription = phrase;
            var hasLength = false;
            foreach (var header in headers)
            {
                var values = header.Value?.Where(v => v != null).ToArray() ?? new string[0];
                if (values.Length == 0)
                    continue;
                switch (header.Key.ToLowerInvariant())
                {
                    case "content-length":
                        response.ContentLength64 = long.Parse(values[0]);
                        hasLength = true;
                        break;
                    case "content-type":
                        response.ContentType = values[0];
                        break;
                    case "transfer-encoding":
                    case "connection":
                    case "keep-alive":
                        break;
                    default:
                        foreach (var value in values)
                        {
                            try { response.AppendHeader(header.Key, value); } catch (ArgumentException) { /* a header HttpListener sets itself */ }
                        }
                        break;
                }
            }
            if (noBody && !hasLength)
                response.ContentLength64 = 0;
            else if (!hasLength)
                response.SendChunked = true;
        }

        public void Dispose()
        {
            _stopping.Cancel();
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
        }

        // The response body: sends status and headers before the first byte (or on Flush).
        sealed class ResponseStream : Stream
        {
            readonly Stream _inner;
            readonly Action _onStart;

            public ResponseStream(Stream inner, Action onStart)
            {
                _inner = inner;
                _onStart = onStart;
            }

            public bool Started { get; private set; }

            void Begin()
            {
                if (Started) return;
                Started = true;
                _onStart();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                Begin();
                _inner.Write(buffer, offset, count);
            }

            public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                Begin();
                return _inner.WriteAsync(buffer, offset, count, cancellationToken);
            }

            public override void Flush()
            {
                Begin();
                _inner.Flush();
            }

            public override Task FlushAsync(CancellationToken cancellationToken)
            {
                Begin();
                return _inner.FlushAsync(cancellationToken);
            }

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
