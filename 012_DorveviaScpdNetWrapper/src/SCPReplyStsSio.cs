using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyStsSio, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyStsSio
    {
        public int nExtendedInfoValid;

        public int nEncConfig;

        public int nEncKeyStatus;

        public int nHardwareId;

        public int nHardwareRev;

        public int nProductId;

        public int nProductVer;

        public int nOemCode;

        public int nFirmwareBoot;

        public int nFirmwareLdr;

        public int nFirmwareApp;

        public int model;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] mac_addr = new byte[6];

        public int number;

        public int com_status;

        public int ct_stat;

        public int pw_stat;

        public int com_retries;

        public int revision;

        public int serial_number;
    }
}
