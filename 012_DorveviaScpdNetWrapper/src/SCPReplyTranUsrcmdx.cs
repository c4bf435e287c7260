using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record SCPReplyTranUsrcmdx, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class SCPReplyTranUsrcmdx
    {
        public int nUserCmndId;

        public int nUserId;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public short[] nArgs = new short[4];

        public int nArgCount;
    }
}
