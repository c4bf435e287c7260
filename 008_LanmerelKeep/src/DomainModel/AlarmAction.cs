/*
 * Holds enabled, logged and optional grace-period settings that the shown alarm action kinds
 * inherit.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class AlarmAction : KeepObject
    {
        public bool IsEnabled { get; set; }
        public bool Logged { get; set; }
        public TimeSpan? GracePeriod { get; set; }
    }
}
