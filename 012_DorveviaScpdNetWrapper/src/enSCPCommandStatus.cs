namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Status carried by a command status reply.
    /// </summary>
    public enum enSCPCommandStatus
    {
        CMND_STS_OK = 1,

        CMND_STS_NAK = 2
    }
}
