using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_FILETRANSFER, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_FILETRANSFER : IConfigCommand
    {
        public short scp_number;

        public short file_type;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200)]
        public char[] file_name = new char[200];
    }
}
