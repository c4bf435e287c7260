/*
 * Two shorts then an int; the int starts at offset 4, so the struct is 8 bytes with no padding.
 */
using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct sioc_schover
    {
        public short rdr_num;

        public short override_type;

        public int nDuration;
    }
}
