/*
 * Formats an optional timestamp as fourteen date-time digits followed by ".0Z".
 */
using System;

namespace Lanmerel.Keep.ActiveDirectory.Helpers
{
    public static class DateTimeHelper
    {
        public static string GetDateTimeInStringFormat(DateTime? dateTime)
        {
            // A null dateTime yields an empty string, never null.
            return $"{dateTime?.ToString("yyyyMMddHHmmss.0Z")}" ?? string.Empty;
        }
    }
}
