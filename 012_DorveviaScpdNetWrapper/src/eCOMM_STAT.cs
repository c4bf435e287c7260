namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Transaction codes of communication status transactions.
    /// </summary>
    public enum eCOMM_STAT
    {
        SCP_CODE_OFFLINE = 1,

        SCP_CODE_FIRMWARE = 2
    }
}
