/*
 * Five reply kinds, implicitly numbered 0 through 4 in declared order.
 */
namespace Lanmerel.Keep.Dorvevia.Messages
{
    public enum OsdpReplyMessageType
    {
        MFG,
        XRD,
        ACK,
        NAK,
        BUSY
    }
}
