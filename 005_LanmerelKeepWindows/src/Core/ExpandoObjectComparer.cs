using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Compares report rows (ExpandoObjects, as dictionaries) by their keys and values, so Distinct drops repeated rows.
    /// </summary>
    public class ExpandoObjectComparer : IEqualityComparer<object>
    {
        public static ExpandoObjectComparer Default() => new ExpandoObjectComparer();

        public new bool Equals(object x, object y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (!(x is IDictionary<string, object> a) || !(y is IDictionary<string, object> b))
                return object.Equals(x, y);
            return a.Count == b.Count && a.All(pair => b.TryGetValue(pair.Key, out var value) && object.Equals(pair.Value, value));
        }

        public int GetHashCode(object obj)
        {
            if (!(obj is IDictionary<string, object> row))
                return obj?.GetHashCode() ?? 0;
            unchecked
            {
                return row.OrderBy(x => x.Key, StringComparer.Ordinal)
                    .Aggregate(17, (hash, pair) => hash * 31 + pair.Key.GetHashCode() * 7 + (pair.Value?.GetHashCode() ?? 0));
            }
        }
    }
}
