/*
 * Common alarm-action settings: enabled and logged flags plus an optional grace period.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class AlarmActionInfo : BaseInfo
    {
        public Boolean IsEnabled { get; set; }

        public Boolean Logged { get; set; }

        public TimeSpan? GracePeriod { get; set; }

    }
}
