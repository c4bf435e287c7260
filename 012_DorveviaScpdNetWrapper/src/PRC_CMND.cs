/*
 * Names four command codes numbered 0 to 3; default(prc_cmnd) is prcNOP.
 */
namespace Dorvevia.ScpdNet.Wrapper
{
    public enum prc_cmnd {
        prcNOP = 0,

        prcCANCEL,

        prcSTART,

        prcRESUME
    };
}
