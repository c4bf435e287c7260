using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_CRD_CNT, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_CRD_CNT : IConfigCommand
    {
        public int area_count;

        public int lastModified;

        public int area_cnt;

        public int code;

        public int cnt;

        public int index;

        public int nScpID;
    }
}
