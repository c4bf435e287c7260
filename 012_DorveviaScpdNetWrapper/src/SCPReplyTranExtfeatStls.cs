using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranExtfeatStls, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranExtfeatStls
    {
        public short nExtFeatureType;

        public short nHardwareType;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] nExtFeatureStatus = new byte[32];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] nExtFeatureData = new byte[32];
    }
}
