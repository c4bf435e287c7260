namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Encryption of the link between the driver and a controller.
    /// </summary>
    public enum SCP_ENCRYPTION_TYPES
    {
        SCP_ENCRYPT_TYPE_NONE = 0,

        SCP_ENCRYPT_TYPE_DEFAULT_KEY = 1,

        SCP_ENCRYPT_TYPE_MASTER_SECRET_KEY = 2,

        SCP_ENCRYPT_TYPE_PKI = 3
    }
}
