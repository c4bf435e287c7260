using System;

namespace Lanmerel.Keep.Dorvevia
{
    /// <summary>
    /// A controller's time zone with the daylight-saving start and end transitions parsed from its
    /// time zone string (both default when it has no daylight rule).
    /// </summary>
    public class TimeZoneHelper
    {
        public TimeZoneHelper(TimeZoneInfo timeZone, TimeZoneInfo.TransitionTime startTransitionTime, TimeZoneInfo.TransitionTime endTransitionTime)
        {
            TimeZone = timeZone;
            StartTransitionTime = startTransitionTime;
            EndTransitionTime = endTransitionTime;
        }

        public TimeZoneInfo TimeZone { get; set; }

        public TimeZoneInfo.TransitionTime StartTransitionTime { get; set; }

        public TimeZoneInfo.TransitionTime EndTransitionTime { get; set; }
    }
}
