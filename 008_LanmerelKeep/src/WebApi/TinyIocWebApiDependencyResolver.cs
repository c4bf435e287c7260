using System;
using System.Collections.Generic;
using System.Web.Http.Dependencies;
using TinyIoC;

namespace Lanmerel.Keep.WebApi
{
    /// <summary>
    /// Lets Web API create controllers and services from the TinyIoC container. Types the container
    /// can't build give null, so Web API falls back to its own defaults.
    /// </summary>
    public class TinyIocWebApiDependencyResolver : IDependencyResolver
    {
        private readonly TinyIoCContainer container;

        public TinyIocWebApiDependencyResolver(TinyIoCContainer container)
        {
            this.container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public object GetService(Type serviceType)
        {
            return container.CanResolve(serviceType) ? container.Resolve(serviceType) : null;
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return container.ResolveAll(serviceType, true);
        }

        public IDependencyScope BeginScope()
        {
            return new TinyIocWebApiDependencyResolver(container.GetChildContainer());
        }

        public void Dispose()
        {
            container.Dispose();
        }
    }
}
