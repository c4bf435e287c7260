using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// Per-instance limits and controller settings; ranges in the comments bound accepted values.
    /// </summary>
    public class InstanceSettingsInfo : BaseInfo
    {
        public SecurityLevels SecurityLevel { get; set; }
        public Int32 MaxCardHolders { get; set; }
        public Int32 MaxAccessLevelsPerCardHolder { get; set; }
        public Int32 MaxAccessLevels { get; set; }
        public Int32 MaxElevatorAccessLevels { get; set; }
        public Int32 MaxElevatorFloors { get; set; }
        /// <summary>
        /// Byte field, so values run 0 to 255.
        /// </summary>
        public Byte IssueCodeSize { get; set; }
        /// <summary>
        /// (1-7)
        /// </summary>
        public Int32 PinLength { get; set; }
        public bool AllowDuplicatePins { get; set; }
        public bool EnforceBoschDuressCodes { get; set; }
        public bool CleanExpiredCards { get; set; }
        public Int32 DuressMode { get; set; }
        public Int32 CharacterMask { get; set; }
        public string AdminEmailAddress { get; set; }
        public Int32 ElevatorRelayTime { get; set; }
        /// <summary>
        /// (1-200)
        /// </summary>
        public Int32 ElevatorPushButtonTime {  get; set; }
        /// <summary>
        /// (0-255)
        /// </summary>
        public Int32? DisconnectTimeout { get; set; }
        /// <summary>
        /// (1-80)
        /// </summary>
        public int TransactionNumber { get; set; }
        /// <summary>
        /// True if "use cont" is enabled.
        /// </summary>
        public Boolean UseCountIsEnabled { get; set; }
        /// <summary>
        /// True if the "opt in" flag is set -- regardless of whether Global DST is turned on.
        /// </summary>
        public Boolean MasterHolidayOptIn { get; set; }

        /// <summary>
        /// Host response timeout.
        /// </summary>
        public Int32 HostResponseTimeout { get; set; }
    }
}
