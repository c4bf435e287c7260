/*
 * Reports a communication state together with the controller's communication error code.
 */
using Dorvevia.ScpdNet.Wrapper;

namespace Lanmerel.Keep.Dorvevia.Messages
{
    public class CommunicationStatus : Message
    {
        public CommunicationStatusEnum Status { get; set; }
        public enSCPCommErr ErrorCode { get; set; }
    }
}
