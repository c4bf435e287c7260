// Stands in for Owin.dll (the OWIN IAppBuilder interface, not served): the builder that Startup.Configuration
// fills with middleware through the extension methods of the other stand-ins.
using System;
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        // middleware: a Type deriving from Microsoft.Owin.OwinMiddleware (constructed with the next one and args),
        // or a Func<AppFunc, AppFunc> where AppFunc is Func<IDictionary<string, object>, Task>.
        IAppBuilder Use(object middleware, params object[] args);

        // Composes the pipeline; returnType is the AppFunc type.
        object Build(Type returnType);
    }
}
