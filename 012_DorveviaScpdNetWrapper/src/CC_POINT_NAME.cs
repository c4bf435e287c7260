using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_POINT_NAME, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_POINT_NAME : IConfigCommand
    {
        public short nScpId;

        public int nUseNames;

        public short nPointType;

        public short nPointNumber;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] cPointName = new char[32];
    }
}
