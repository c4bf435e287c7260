/*
 * Two message kinds, implicitly numbered OsdpMfg = 0 and OsdpXwr = 1.
 */
namespace Lanmerel.Keep.Dorvevia.Models
{
    public enum OsdpMessageType
    {
        OsdpMfg,
        OsdpXwr
    }
}
