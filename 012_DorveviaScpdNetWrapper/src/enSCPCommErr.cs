namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Members without a value take the previous one plus one, so Timeout is 1 and Cipher is 8; the
    /// jumps to 20 and 30 keep the later groups apart.
    /// </summary>
    public enum enSCPCommErr
    {
        /// <summary>
        /// No communication error.
        /// </summary>
        enSCPCommNoError = 0,

        enSCPCommTimeout,

        enSCPCommReplyTooLong,

        enSCPCommCommandTooLong,

        enSCPCommCRCError,

        enSCPCommSequenceNumber,

        enSCPCommDetached,

        enSCPCommDeleted,

        enSCPCommCipher,

        /// <summary>
        /// The controller is already attached: a repeated connect (9).
        /// </summary>
        ERR_BUSY,

        /// <summary>
        /// enSCPCommNoErrAes (21) is a success code although it is not zero.
        /// </summary>
        enSCPCommLogOn = 20,

        enSCPCommNoErrAes = 21,

        /// <summary>
        /// NoPassword through AesKey are 31 to 34.
        /// </summary>
        enSCPCommScpType = 30,

        enSCPCommNoPassword,

        enSCPCommNoAesSet,

        enSCPCommNoAesScp,

        enSCPCommAesKey
    };
}
