/*
 * Eight 16-bit fields, 16 bytes with no padding: nOutput first, then four Tmp fields including a
 * repeat count, then three Prm fields.
 */
using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct sioc_octl
    {
        public short nOutput;

        public short nTmpCommand;

        public short nTmpOnTime;

        public short nTmpOffTime;

        public short nTmpRepeat;

        public short nPrmCommand;

        public short nPrmOnTime;

        public short nPrmOffTime;
    };
}
