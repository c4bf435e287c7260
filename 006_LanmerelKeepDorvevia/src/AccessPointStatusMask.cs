namespace Lanmerel.Keep.Dorvevia
{
    /// <summary>
    /// Bits of a reader's access point status; each member is one bit.
    /// </summary>
    [System.Flags]
    public enum AccessPointStatusMask
    {
        InExtendedHeldOpenMode = 1,

        InPreAlarm = 2,

        LockedForcedOpen = 4,

        LockedHeldOpen = 8,

        MaskedLockedForcedOpen = 16,

        MaskedLockedHeldOpen = 32
    }
}
