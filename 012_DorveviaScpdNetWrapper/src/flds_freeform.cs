/*
 * Declares a record of two 16-bit fields laid out sequentially, 4 bytes in all.
 */
using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    [StructLayout(LayoutKind.Sequential,Pack = 4)]
    public struct flds_freeform
    {
        public short nFieldType; 

        public short nFieldSize;
    };
}
