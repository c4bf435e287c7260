/*
 * Names seven message type codes pinned to 0 through 6; the default is SCP_POLL.
 */
namespace Dorvevia.ScpdNet.Wrapper
{
    public enum enSCPMessageType
    {
        SCP_POLL = 0,
        SCP_COMMAND = 1,
        SCP_ACK = 2,
        SCP_REPLY = 3,
        SCP_REPLY_RETURN = 4,
        SCP_MESSAGE = 5,
        SCP_APP_CMND = 6
    };
}
