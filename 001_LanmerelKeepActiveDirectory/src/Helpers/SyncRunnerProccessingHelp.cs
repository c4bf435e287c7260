/*
 * Splits a list into consecutive chunks of at most nSize items, producing each one lazily as it is
 * requested.
 */
using System.Collections.Generic;
using System;

namespace Lanmerel.Keep.ActiveDirectory.Helpers
{
    class SyncRunnerProccessingHelp
    {
        public static IEnumerable<List<T>> SplitList<T>(List<T> locations, int nSize = 30)
        {
            for (int i = 0; i < locations.Count; i += nSize)
            {
                // For 65 items and the default of 30 this yields 30, 30 and 5. GetRange makes each
                // chunk a new list.
                yield return locations.GetRange(i, Math.Min(nSize, locations.Count - i));
            }
        }
    }

}
