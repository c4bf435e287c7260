// Stands in for TinyIoC's container (TinyIoCContainer; a source-only package, not served): registration of
// types and instances, resolution with constructor injection, as the server and its Web API resolver call it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TinyIoC
{
    public class TinyIoCResolutionException : Exception
    {
        public TinyIoCResolutionException(Type type, Exception inner = null)
            : base($"Unable to resolve type: {type.FullName}", inner) { }
    }

    public sealed class TinyIoCContainer : IDisposable
    {
        public static TinyIoCContainer Current { get; } = new TinyIoCContainer(null);

        readonly TinyIoCContainer _parent;
        readonly ConcurrentDictionary<Type, Func<TinyIoCContainer, object>> _registrations = new ConcurrentDictionary<Type, Func<TinyIoCContainer, object>>();

        public TinyIoCContainer() : this(null) { }

        TinyIoCContainer(TinyIoCContainer parent)
        {
            _parent = parent;
        }

        // An interface or abstract type registered against an implementation gets one shared instance;
        // a concrete type gets a new instance on each resolve.
        public void Register<TRegister, TImplementation>() where TRegister : class where TImplementation : class, TRegister
        {
            var implementation = typeof(TImplementation);
            if (typeof(TRegister).IsInterface || typeof(TRegister).IsAbstract)
            {
                var single = new Lazy<object>(() => Construct(implementation, this));
                _registrations[typeof(TRegister)] = c => single.Value;
            }
            else
            {
                _registrations[typeof(TRegister)] = c => c.Construct(implementation, c);
            }
        }

        public void Register<TRegister>(TRegister instance) where TRegister : class
        {
            _registrations[typeof(TRegister)] = c => instance;
        }

        public TRegister Resolve<TRegister>() where TRegister : class => (TRegister)Resolve(typeof(TRegister));

        public object Resolve(Type resolveType)
        {
            var factory = FindRegistration(resolveType);
            if (factory != null)
                return factory(this);
            if (!IsConstructible(resolveType))
                throw new TinyIoCResolutionException(resolveType);
            return Construct(resolveType, this);
        }

        public bool CanResolve(Type resolveType) => CanResolve(resolveType, new HashSet<Type>());

        public IEnumerable<object> ResolveAll(Type resolveType, bool includeUnnamed)
        {
            var factory = FindRegistration(resolveType);
            return factory == null ? Enumerable.Empty<object>() : new[] { factory(this) };
        }

        public TinyIoCContainer GetChildContainer() => new TinyIoCContainer(this);

        public void Dispose()
        {
            _registrations.Clear();
        }

        Func<TinyIoCContainer, object> FindRegistration(Type type)
        {
            for (var c = this; c != null; c = c._parent)
                if (c._registrations.TryGetValue(type, out var factory))
                    return factory;
            return null;
        }

        bool CanResolve(Type type, HashSet<Type> visiting)
        {
            if (FindRegistration(type) != null)
                return true;
            if (!IsConstructible(type) || !visiting.Add(type))
                return false;
            var ok = PickConstructor(type, t => CanResolve(t, visiting)) != null;
            visiting.Remove(type);
            return ok;
        }

        static bool IsConstructible(Type type) =>
            type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type);

        // The public constructor with the most parameters that can all be resolved.
        static ConstructorInfo PickConstructor(Type type, Func<Type, bool> canResolve) =>
            type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => canResolve(p.ParameterType)));

        object Construct(Type type, TinyIoCContainer scope)
        {
            var ctor = PickConstructor(type, scope.CanResolve) ?? throw new TinyIoCResolutionException(type);
            try
            {
                return ctor.Invoke(ctor.GetParameters().Select(p => scope.Resolve(p.ParameterType)).ToArray());
            }
            catch (TargetInvocationException e)
            {
                throw new TinyIoCResolutionException(type, e.InnerException);
            }
        }
    }
}
