using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyStsAcr, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyStsAcr
    {
        public int number;

        public int rdr_status;

        public int strk_status;

        public int door_status;

        public int ap_status;

        public int rex_status0;

        public int actl_flags;

        public int altrdr_status;

        public int actl_flags_extd;

        public int nExtFeatureType;

        public int nHardwareType;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] nExtFeatureStatus = new byte[32];

        public int mode;

        public int rex_status1;
    }
}
