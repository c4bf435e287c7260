using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// One configuration command as the driver takes it: the command number, a reserved word, then
    /// the payload. 4 + 1048 = 1052 bytes, the size used when the driver does not report its own.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CFG_CMND
    {
        public short command;

        public short reserved;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1048)]
        public byte[] cfgCmndBuffer;
    }
}
