using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranAsset, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranAsset
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] cAssetId = new byte[32];

        public int cardholder_tran_type;

        public int cardholder_tran_code;

        public int cardholder_id;
    }
}
