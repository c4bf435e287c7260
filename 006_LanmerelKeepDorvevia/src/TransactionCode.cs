namespace Lanmerel.Keep.Dorvevia
{
    /// <summary>
    /// Transaction codes the driver reports for status and feature transactions.
    /// </summary>
    public enum TransactionCode
    {
        TransactionProxyUnknown = 1,

        EGPRangeStatus = 2,

        MasterControlStatus = 3,

        FeatureStatusEvent = 4
    }
}
