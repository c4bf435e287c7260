/*
 * Stores objects in the process-wide MemoryCache by key; each write expires sixty seconds later,
 * and reads fetch entries by key.
 */
using System;
using System.Runtime.Caching;

namespace Lanmerel.Keep.Dorvevia
{
    internal static class LocalCache
    {
        private static MemoryCache Default = MemoryCache.Default;

        public static void AddOrUpdate(string key, object entry)
        {
            Default.Set(
                key: key,
                value: entry,
                policy: new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(60) });
        }

        /// <summary>
        /// Returns null once the key is missing or its sixty seconds have passed.
        /// </summary>
        public static object GetObject(string key) => Default[key];
    }
}
