/*
 * Describes a door action by its method, start and end times, and an integer priority.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class iStarDoorActionInfo : BaseInfo
    {
        public iStarDoorActionMethods Method { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int Priority { get; set; }
    }
}
