using System;

namespace OscarWpfSample.Wrapper
{
    /// <summary>
    /// Oscar timestamps are microseconds since the Unix epoch, in UTC.
    /// </summary>
    internal static class DateTimeUtility
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime OscarTimestampToDateTime(long timestamp)
        {
            return Epoch.AddTicks(timestamp * 10);
        }

        public static ulong DateTimeToOscarTimestamp(DateTime dateTime)
        {
            return (ulong)((dateTime.ToUniversalTime() - Epoch).Ticks / 10);
        }
    }
}
