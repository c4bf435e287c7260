/*
 * Seven 16-bit fields, 14 bytes; offsets follow the declared order, e.g. beep_count at offset 12,
 * so moving a field changes the marshaled layout.
 */
using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct sioc_olrled
    {
        public short nAction;

        public short on_color;

        public short off_color;

        public short on_time;

        public short off_time;

        public short repeat_count;

        public short beep_count;
    };
}
