/*
 * Two 16-bit fields, nReader at offset 0 and nBeeps at 2, 4 bytes.
 */
using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct sioc_rbctl
    {
        public short nReader;

        public short nBeeps;
    };
}
