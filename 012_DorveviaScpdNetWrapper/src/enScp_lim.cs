/*
 * Names fixed limits as enum members, so each needs a cast, such as (int)enScp_lim.MAX_SIO_PER_SCP
 * giving 96, to size an array or bound a loop.
 */
namespace Dorvevia.ScpdNet.Wrapper
{
    public enum enScp_lim
    {
        /// <summary>
        /// MAX_PORTS, MAX_SCPS and MAX_OSDP_PASSTHROUGH are all 1024, so converting 1024 back with
        /// ToString can yield any of those names.
        /// </summary>
        MAX_PORTS = 1024,

        MAX_SCPS = 1024,

        MAX_SIO_PER_SCP = 96,

        MAX_ACR_PER_SCP = 64,

        MAX_ACR_PER_ALVL = 128,

        /// <summary>
        /// Access level limits step 6, 32, 128, then 255, the same value as MAX_TIMEZONE,
        /// MAX_HOLIDAY, MAX_SIODC_DATA and MAX_NV_DATA_SIZE.
        /// </summary>
        MAX_ALVL_STD = 6,

        MAX_ALVL_EXTD = 32,

        MAX_ALVL_128 = 128,

        MAX_ALVL_255 = 255,

        MAX_PIN_STD = 8,

        MAX_PIN_EXTD = 15,

        MAX_ULVL = 8,

        MAX_FREEFORM_FIELDS = 8,

        MAX_FREEFORM_SIZE = 128,

        MAX_ICVT = 4,

        MAX_CFMT = 8,

        MAX_CFMT_A = 8,

        MAX_TIMEZONE = 255,

        MAX_HOLIDAY = 255,

        MAX_TZINT = 12,

        MAX_DST_TBLS = 20,

        MAX_DSTPAIRS = 20,

        MAX_MPG = 256,

        MAX_MPPERMPG = 128,

        MAX_SIODC_DATA = 255,

        MAX_ASSET_SIZE = 16,

        MAX_OWNERS = 8,

        MAX_ASSET_ARGS = 16,

        MAX_ASSET_CLASS_PER_GROUP = 64,

        MAX_BIO1 = 9,

        MAX_BIO2 = 512,

        MAX_BIO3 = 348,

        MAX_BIO_TEMPLATE = 1536,

        MAX_BIO_TEMPLATE_EXT = 2048,

        MAX_OSDP_PASSTHROUGH = 1024,

        MAX_OAL_PARAMS_SIZE = 256,

        MAX_SIM_KEYS_SIZE = 32,

        MAX_RLEDMODE = 3,

        MAX_RLEDID = 15,

        MAX_UCMND_NAME = 6,

        MAX_UCMND_ARGS_CONFIG = 4,

        MAX_UCMND_ARGS_LOG = 4,

        MAX_RESOURCES_PER_LOGIN = 64,

        MAX_OPERATING_MODES = 8,

        MAX_LANGUAGES = 16,

        MAX_OSDP_BITMAP_SIZE = 16,

        MAX_CONTROL_LIST = 16,

        MAX_NV_DATA_SIZE = 255,
    };
}
