namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// State of a controller's encryption key.
    /// </summary>
    public enum keyStatus_t
    {
        SCP_ENCRYPT_KEY_STATUS_UNVERIFIED = 0,

        SCP_ENCRYPT_KEY_STATUS_VERIFIED = 1,

        SCP_ENCRYPT_KEY_STATUS_CONFLICT = 2
    }
}
