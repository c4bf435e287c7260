namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Transaction codes of system transactions.
    /// </summary>
    public enum eCOS_SYS
    {
        SCP_CODE_SYSCOMM_POWERUPDIAG = 1,

        SCP_CODE_SYSCOMM_ONLINE = 2,

        SCP_CODE_SYSCOMM_OFFLINE = 3,

        SCP_CODE_SYSCOMM_PINGREQUEST = 4,

        SCP_CODE_SYSCOMM_PINGREPLY = 5
    }
}
