/*
 * Three 16-bit fields in declared order, 6 bytes in all, with no padding after them.
 */
using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct sOutCmnd
    {
        public short nOutput;

        public short nOutCommand;

        public short nPulseTime;
    }
}
