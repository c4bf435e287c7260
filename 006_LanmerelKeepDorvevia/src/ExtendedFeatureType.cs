namespace Lanmerel.Keep.Dorvevia
{
    /// <summary>
    /// Extended features a controller reports on.
    /// </summary>
    public enum ExtendedFeatureType
    {
        OtisDecOnline = 1,

        OtisDecOffline = 2
    }
}
