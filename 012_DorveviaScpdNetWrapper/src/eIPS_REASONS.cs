namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Why an intrusion point set reported.
    /// </summary>
    public enum eIPS_REASONS
    {
        SCP_IPS_REASON_COS = 1,

        SCP_IPS_REASON_ACR = 2,

        SCP_IPS_REASON_ACR_ACK = 3,

        SCP_IPS_REASON_ACR_AUXIN = 4,

        SCP_IPS_REASON_ACR_AUXIN_ACK = 5,

        SCP_IPS_REASON_ISPOINT = 6
    }
}
