using System;

namespace Lanmerel.Keep.Dorvevia.Models
{
    /// <summary>
    /// These are complex modifiers that can be assigned to a floor by the Kone EC-20. This only makes sense if you are using a Kone EC-20
    /// andhave serious implications for how the elevator security works.
    /// </summary>
    [Flags]
    public enum KoneFlags
    {
        /// <summary>
        /// Bits 0x1 to 0x20 apply in the normal state.
        /// </summary>
        DopSourceFrontAllowed = 0x1,
        DopSourceRearAllowed = 0x2,
        DopAllowedDestinationFront = 0x4,
        DopAllowedDestinationRear = 0x8,
        CopAllowedDestinationFront = 0x10,
        CopAllowedDestinationRear = 0x20,
        /// <summary>
        /// Bits 0x100 to 0x2000 mirror the six lower flags for the disconnected state, each shifted
        /// left by 8. For example, 0x1 becomes 0x100. Bits 0x40 and 0x80 are unused.
        /// </summary>
        DopSourceFrontAllowedInDisconnectedState = 0x100,
        DopSourceRearAllowedInDisconnectedState = 0x200,
        DopAllowedDestinationFrontInDisconnectedState = 0x400,
        DopAllowedDestinationRearInDisconnectedState = 0x800,
        CopAllowedDestinationFrontInDisconnectedState = 0x1000,
        CopAllowedDestinationRearInDisconnectedState = 0x2000,
    }
}
