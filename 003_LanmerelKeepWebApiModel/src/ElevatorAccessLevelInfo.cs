/*
 * Elevator access level record identified by a numeric Index.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class ElevatorAccessLevelInfo : BaseInfo
    {
        public Int32 Index { get; set; }
    }
}
