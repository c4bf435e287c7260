using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// Configuration command record CC_ACTN, laid out as the driver reads it from a CFG_CMND payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class CC_ACTN : IConfigCommand
    {
        public CC_ACTN()
        {
        }

        /// <summary>
        /// A command whose header already names the action type that selects the payload.
        /// </summary>
        public CC_ACTN(int actionType)
        {
            hdr.action_type = actionType;
        }

        public CC_ACTN_HDR hdr = new CC_ACTN_HDR();

        public CC_RLED_TMP rled_tmp = new CC_RLED_TMP();

        public CC_TEMP_ACR_MODE temp_acr_mode = new CC_TEMP_ACR_MODE();

        public CC_DELAY delay = new CC_DELAY();

        public CC_MPMASK mp_mask = new CC_MPMASK();

        public CC_CPCTL cp_ctl = new CC_CPCTL();

        public CC_ACRMODE acr_mode = new CC_ACRMODE();

        public CC_FOMASK fo_mask = new CC_FOMASK();

        public CC_HOMASK ho_mask = new CC_HOMASK();

        public CC_UNLOCK unlock = new CC_UNLOCK();

        public CC_PROCEDURE proc = new CC_PROCEDURE();

        public CC_TZCOMMAND tz_ctl = new CC_TZCOMMAND();

        public CC_ACRLEDMODE led_mode = new CC_ACRLEDMODE();

        public CC_APBFREEPASS apb_free = new CC_APBFREEPASS();

        public CC_AREASET area_set = new CC_AREASET();

        public CC_TVCOMMAND tv_ctl = new CC_TVCOMMAND();

        public int dial_str;

        public CC_HEXOUT hexout = new CC_HEXOUT();

        public CC_MPGSET mpg_set = new CC_MPGSET();

        public CC_MPGTESTMASK mpg_test_mask = new CC_MPGTESTMASK();

        public CC_MPGTESTACTIVE mpg_test_active = new CC_MPGTESTACTIVE();

        public int acr_abort;

        public CC_LCDTEXT lcd_text = new CC_LCDTEXT();

        public int dial_str_alt;

        public CC_IPS_SET ips_set = new CC_IPS_SET();

        public CC_CARD_SIM card_sim = new CC_CARD_SIM();

        public CC_USELIMIT use_limit = new CC_USELIMIT();

        public int oper_mode;

        public CC_KEYS_SIM key_sim = new CC_KEYS_SIM();
    }
}
