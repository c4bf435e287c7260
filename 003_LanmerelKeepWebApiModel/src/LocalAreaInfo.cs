/*
 * Local area settings: an index, enabled, multiple-occupancy and air-lock flags, maximum and
 * current occupancy, and LogCountUp and LogCountDown values.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class LocalAreaInfo : BaseInfo
    {
        public Int32 Index { get; set; }
        public Boolean IsMultipleOccupancy { get; set; }
        public Int32 MaximumOccupancy { get; set; }
        public Int32 LogCountUp { get; set; }
        public Int32 LogCountDown { get; set; }
        public Boolean IsAirLock { get; set; }
        public Boolean IsEnabled { get; set; }
        public Int32 Occupancy { get; set; }
    }
}
