using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Reply record LOGIN_RESOURCE_SPEC, laid out as the driver writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct LOGIN_RESOURCE_SPEC
    {
        public int nResourceCount;

        public short nResourceFlags;

        public short nResourceNumber;

        public short nResourceType;
    }
}
