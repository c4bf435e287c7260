namespace Lanmerel.Keep.Dorvevia
{
    /// <summary>
    /// Hardware that reports extended feature transactions.
    /// </summary>
    public enum ExtendedHardwareType
    {
        DatumController = 1
    }
}
