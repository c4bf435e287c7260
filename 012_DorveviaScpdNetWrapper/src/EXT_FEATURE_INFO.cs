using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Extended feature settings of a reader mode command (lock modes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EXT_FEATURE_INFO
    {
        public IPBoverrides sIPBoverrides;
    }

    /// <summary>
    /// Inside push-button overrides: the input and output (SIO and number) and the long press.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IPBoverrides
    {
        public short iIPB_sio;
        public short iIPB_number;
        public short iIPB_long_press;
        public short iIPB_out_sio;
        public short iIPB_out_num;
    }
}
