// Stands in for Microsoft.Owin.Cors (not served): CorsOptions.AllowAll and UseCors, answering preflight
// requests and letting any origin read the responses of the middleware behind it.
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Cors;

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        // Any origin, header and method, with credentials.
        public static CorsOptions AllowAll => new CorsOptions();
    }

    public class CorsMiddleware : OwinMiddleware
    {
        public CorsMiddleware(OwinMiddleware next, CorsOptions options) : base(next) { }

        public override Task Invoke(IOwinContext context)
        {
            var origin = context.Request.Headers.Get("Origin");
            if (string.IsNullOrEmpty(origin))
                return Next.Invoke(context);

            var headers = context.Response.Headers;
            headers.Set("Access-Control-Allow-Origin", origin);
            headers.Set("Access-Control-Allow-Credentials", "true");

            var requestedMethod = context.Request.Headers.Get("Access-Control-Request-Method");
            if (context.Request.Method == "OPTIONS" && !string.IsNullOrEmpty(requestedMethod))
            {
                headers.Set("Access-Control-Allow-Methods", requestedMethod);
                var requestedHeaders = context.Request.Headers.Get("Access-Control-Request-Headers");
                if (!string.IsNullOrEmpty(requestedHeaders))
                    headers.Set("Access-Control-Allow-Headers", requestedHeaders);
                context.Response.StatusCode = 200;
                return Task.FromResult(0);
            }
            return Next.Invoke(context);
        }
    }
}

namespace Owin
{
    public static class CorsExtensions
    {
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options) => app.Use(typeof(CorsMiddleware), options);
    }
}
