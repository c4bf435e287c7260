/*
 * Names four levels, 0 to 3; the default, 0, is enSCPDebugOff.
 */
namespace Dorvevia.ScpdNet.Wrapper
{
    public enum enSCPDebugLevel
    {
        enSCPDebugOff = 0,

        enSCPDebugToFile,

        enSCPDebugToFileCmnd,

        enSCPDebugToDebugger
    };
}
