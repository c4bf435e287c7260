using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// Base for all controllers, with shared network, time and status fields.
    /// </summary>
    public class ControllerInfo : BaseInfo
    {
        public string? MacAddress { get; set; }
        /// <summary>
        /// Version and Status are marked GeneratorIgnore.
        /// </summary>
        [GeneratorIgnore]
        public string? Version { get; set; }
        public string? TimeZone { get; set; }
        public DateTime? LastUpdatedOn { get; set; }
        /// <summary>
        /// A plain bool, so a controller with no value is enabled.
        /// </summary>
        public bool IsDisabled { get; set; }

        // this is not a control, but the time that the transaction server last reached out
        public DateTime? LastPing { get; set; }

        [GeneratorIgnore]
        public ControllerStatusItem? Status { get; set; }
    }
}
