/*
 * Names six status codes, 0 to 5; 0, enCpNoError, is the default value.
 */
namespace Dorvevia.ScpdNet.Wrapper
{
    public enum enCmndPost
    {
        enCpNoError = 0,

        enCpScpNum = 1,

        enCpOffLine = 2,

        enCpBusy = 3,

        enCpMissingPrereq = 4,

        enCpInvalidData = 5,
    };
}
