/*
 * Twelve 16-bit fields, 24 bytes: nReader at 0, six Tmp fields at offsets 2 to 12 ending in a
 * repeat count, then five Prm fields at 14 to 22 with no repeat.
 */
using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct sioc_rlctl
    {
        public short nReader;

        public short nTmpCommand;

        public short nTmpOnColor;

        public short nTmpOffColor;

        public short nTmpOnTime;

        public short nTmpOffTime;

        public short nTmpRepeat;

        public short nPrmCommand;

        public short nPrmOnColor;

        public short nPrmOffColor;

        public short nPrmOnTime;

        public short nPrmOffTime;
    };
}
