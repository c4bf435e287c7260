// Stands in for System.Web.Http.Owin (package Microsoft.AspNet.WebApi.Owin, not served): UseWebApi, which turns
// each OWIN request into an HttpRequestMessage for Web API's HttpServer and writes its HttpResponseMessage back.
// A request no route matches goes on to the next middleware (e.g. SignalR).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Hosting;
using System.Web.Http.Owin;
using System.Web.Http.Routing;
using Microsoft.Owin;

namespace System.Web.Http.Owin
{
    public class HttpMessageHandlerAdapter : OwinMiddleware
    {
        readonly HttpConfiguration _configuration;
        readonly HttpMessageInvoker _invoker;

        public HttpMessageHandlerAdapter(OwinMiddleware next, HttpConfiguration configuration) : base(next)
        {
            _configuration = configuration;
            _invoker = new HttpMessageInvoker(new HttpServer(configuration), disposeHandler: false);
        }

        public override async Task Invoke(IOwinContext context)
        {
            var owinRequest = context.Request;
            var request = new HttpRequestMessage(new HttpMethod(owinRequest.Method), owinRequest.Uri)
            {
                Content = new StreamContent(owinRequest.Body ?? System.IO.Stream.Null)
            };
            foreach (var header in owinRequest.Headers)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            request.Properties["MS_OwinEnvironment"] = context.Environment;
            request.Properties["MS_OwinContext"] = context;
            request.SetRequestContext(new HttpRequestContext
            {
                Configuration = _configuration,
                Principal = owinRequest.User,
                Url = new UrlHelper(request),
                VirtualPathRoot = "/",
                IsLocal = context.Get<bool>("server.IsLocal"),
                IncludeErrorDetail = _configuration.IncludeErrorDetailPolicy != IncludeErrorDetailPolicy.Never
            });

            using (request)
            using (var response = await _invoker.SendAsync(request, owinRequest.CallCancelled))
            {
                if (request.Properties.ContainsKey(HttpPropertyKeys.NoRouteMatched) && response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    await Next.Invoke(context);
                    return;
                }

                var owinResponse = context.Response;
                owinResponse.StatusCode = (int)response.StatusCode;
                owinResponse.ReasonPhrase = response.ReasonPhrase;
                var headers = response.Headers.AsEnumerable();
                if (response.Content != null)
                {
                    // Asking for the length lets a content that knows it send it, so the host need not chunk.
                    var _ = response.Content.Headers.ContentLength;
                    headers = headers.Concat(response.Content.Headers);
                }
                foreach (var header in headers)
                {
                    if (header.Key.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                        continue;
                    owinResponse.Headers[header.Key] = header.Value.ToArray();
                }
                if (response.Content != null)
                    await response.Content.CopyToAsync(owinResponse.Body);
            }
        }
    }
}

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration) =>
            builder.Use(typeof(HttpMessageHandlerAdapter), configuration);
    }
}
