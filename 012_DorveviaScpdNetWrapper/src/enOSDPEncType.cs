namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Secure channel setting of an OSDP downstream device.
    /// </summary>
    public enum enOSDPEncType
    {
        SCPOSDPEncType_None = 0,

        SCPOSDPEncType_Default = 1,

        SCPOSDPEncType_Secret = 2,

        SCPOSDPEncType_PKI = 3
    }
}
