using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    /// <summary>
    /// A body for PUTs whose endpoint reads nothing from the body; it serializes as {}.
    /// </summary>
    public class EmptyBody
    {
    }

    /// <summary>
    /// Query parameters that carry only isPrivate.
    /// </summary>
    public class IsPrivateParams<T>
    {
        public IsPrivateParams(T isPrivate)
        {
            this.isPrivate = isPrivate;
        }

        public T isPrivate { get; }
    }

    /// <summary>
    /// One query parameter named after the argument given to it: new q&lt;string&gt;(productName)
    /// gives ?productName=....
    /// </summary>
    public class q<T> : IEnumerable<KeyValuePair<string, object>>
    {
        readonly KeyValuePair<string, object> _pair;

        public q(T value, [CallerArgumentExpression("value")] string name = null)
        {
            _pair = new KeyValuePair<string, object>(name, value);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            yield return _pair;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler fills a parameter marked with this with the text of another argument; the
    /// attribute is not in .NET Framework 4.8, so it is declared here for this assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute
    {
        public CallerArgumentExpressionAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}
