using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_KEYS_SIM, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_KEYS_SIM : IConfigCommand
    {
        public short nScp;

        public short nAcr;

        public short nKeys;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] keys = new char[32];
    }
}
