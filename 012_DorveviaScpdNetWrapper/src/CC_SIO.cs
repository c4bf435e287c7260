using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SIO, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SIO : IConfigCommand
    {
        public short scp_number;

        public int lastModified;

        public short sio_number;

        public short nInputs;

        public short nOutputs;

        public short nReaders;

        public short model;

        public int revision;

        public int ser_num_low;

        public int ser_num_high;

        public short enable;

        public short port;

        public short channel_out;

        public short channel_in;

        public short address;

        public int e_max;

        public int flags;

        public short nSioNextIn;

        public short nSioNextOut;

        public int nSioNextRdr;
    }
}
