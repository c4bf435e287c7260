using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_SCP_ADBS, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_SCP_ADBS : IConfigCommand
    {
        public short nScpID;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public flds_freeform[] fldsFreeform = new flds_freeform[16];

        public int nFreeformBlockSize;

        public int lastModified;

        public int nCards;

        public int nAlvl;

        public int nPinDigits;

        public int bIssueCode;

        public int bApbLocation;

        public int bActDate;

        public int bDeactDate;

        public int bVacationDate;

        public int bUpgradeDate;

        public int bUserLevel;

        public int bUseLimit;

        public int bSupportTimedApb;

        public int nTz;

        public int bAssetGroup;
    }
}
