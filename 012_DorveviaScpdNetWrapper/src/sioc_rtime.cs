/*
 * A single 16-bit field, so the marshaled struct is 2 bytes.
 */
using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct sioc_rtime
    {
        public short reply_delay;
    };
}
