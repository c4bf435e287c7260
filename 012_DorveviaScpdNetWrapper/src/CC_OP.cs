using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_OP, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_OP : IConfigCommand
    {
        public short scp_number;

        public short nScpID;

        public int type;

        public int op_number_1;

        public int op_type_1;

        public int pulse_width_1;

        public int pulse_width_multiplier_1;

        public int delay;

        public int delay_multiplier;

        public int op_number_2;

        public int pulse_width_multiplier_2;

        public int pulse_width_2;

        public int op_type_2;

        public int lastModified;

        public short sio_number;

        public short output;

        public short mode;
    }
}
