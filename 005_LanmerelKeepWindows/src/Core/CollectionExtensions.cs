using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Small helpers the screens call on their lists.
    /// </summary>
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
                collection.Add(item);
        }

        /// <summary>
        /// The items with each one that matches swapped for the replacement.
        /// </summary>
        public static IEnumerable<T> ReplaceItem<T>(this IEnumerable<T> source, Func<T, bool> match, T replacement)
        {
            return source.Select(x => match(x) ? replacement : x);
        }

        /// <summary>
        /// Removes every item that matches.
        /// </summary>
        public static void RemoveAll<T>(this ICollection<T> collection, Func<T, bool> match)
        {
            foreach (var item in collection.Where(match).ToList())
                collection.Remove(item);
        }

        /// <summary>
        /// Whether the time lies within start and end, both included.
        /// </summary>
        public static bool Between(this DateTime value, DateTime start, DateTime end)
        {
            return value >= start && value <= end;
        }

        /// <summary>
        /// Filters by the predicate only when the condition holds.
        /// </summary>
        public static IEnumerable<T> ConditionalWhere<T>(this IEnumerable<T> source, bool condition, Func<T, bool> predicate)
        {
            return condition ? source.Where(predicate) : source;
        }
        public static void EnqueueRange<T>(this Queue<T> queue, IEnumerable<T> items)
        {
            foreach (var item in items)
                queue.Enqueue(item);
        }

        /// <summary>
        /// The index of the first item that matches, or -1.
        /// </summary>
        public static int FindIndex<T>(this IList<T> list, Func<T, bool> match)
        {
            for (var i = 0; i < list.Count; i++)
                if (match(list[i])) return i;
            return -1;
        }

        /// <summary>
        /// The single item that matches (default when none) is handed back in found; true when
        /// there is one and it also passes compare.
        /// </summary>
        public static bool SingleOrDefaultAndCompare<T>(this IEnumerable<T> items, out T found, Func<T, bool> match, Func<T, bool> compare)
        {
            found = items.SingleOrDefault(match);
            return found != null && compare(found);
        }
    }
}
