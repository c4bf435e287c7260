/*
 * Names three status codes, 0 to 2; the default is enSCPCommUnknown.
 */
namespace Dorvevia.ScpdNet.Wrapper
{
	public enum enSCPComm
	{
        enSCPCommUnknown = 0,

        enSCPCommFailed,

        enSCPCommOk
	};
}
