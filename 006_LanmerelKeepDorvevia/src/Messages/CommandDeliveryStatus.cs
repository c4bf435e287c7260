/*
 * Reports a command's delivery result as a tag, a status enum, readable status text and a reason.
 */
namespace Lanmerel.Keep.Dorvevia.Messages
{
    public class CommandDeliveryStatus : Message
    {
        public int Tag { get; set; }

        public CommandDeliveryStatusEnum Status { get; set; }

        public string StatusText { get; set; }

        public string Reason { get; set; }
    }
}
