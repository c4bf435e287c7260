using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranSComm, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranSComm
    {
        public int comm_sts;

        public byte model;

        public int revision;

        public int ser_num;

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

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] mac_addr = new byte[6];
    }
}
