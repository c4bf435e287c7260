/*
 * Three 16-bit fields, i_days, i_start and i_end, in sequential order, 6 bytes in all.
 */
using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct tz_int {
        public short i_days;

        public short i_start;

        public short i_end;
    };
}
