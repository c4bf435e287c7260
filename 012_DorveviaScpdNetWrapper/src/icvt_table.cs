/*
 * Declares four 16-bit fields in sequence, 8 bytes; Pack = 4 never pads 2-byte fields.
 */
using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct icvt_table
    {
        public short priority;

        public short status_code;

        public short res_code_1;

        public short res_code_2;
    };
}
