using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Card format specification of command 1102: a Wiegand (sensor) or a magnetic stripe
    /// (mt2_acs) layout, one over the other.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    public struct SCP_CARD_FORMAT
    {
        [FieldOffset(0)]
        public CardFormatWGND sensor;

        [FieldOffset(0)]
        public CardFormatMT2 mt2_acs;
    }

    /// <summary>
    /// Wiegand card layout: bit count, parity and field positions.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CardFormatWGND
    {
        public short flags;
        public short bits;
        public short pe_ln;
        public short pe_loc;
        public short po_ln;
        public short po_loc;
        public short fc_ln;
        public short fc_loc;
        public short ch_ln;
        public short ch_loc;
        public short ic_ln;
        public short ic_loc;
    }

    /// <summary>
    /// Magnetic stripe (track 2) card layout: digit counts and field positions.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CardFormatMT2
    {
        public short flags;
        public short min_digits;
        public short max_digits;
        public short fc_ln;
        public short fc_loc;
        public short ch_ln;
        public short ch_loc;
        public short ic_ln;
        public short ic_loc;
    }
}
