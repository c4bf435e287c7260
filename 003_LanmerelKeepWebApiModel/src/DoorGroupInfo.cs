using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// Door group; the built-in group is flagged by IsAllDoorsGroup.
    /// </summary>
    public class DoorGroupInfo : BaseInfo
    {
        /// <summary>
        /// True if this is the built-in, "All Doors" Door Group -- read-only.
        /// </summary>
        public Boolean IsAllDoorsGroup { get; set; }
    }
}
