/*
 * Describes a rejected command with a reason, a data value, the command bytes and a numeric
 * description.
 */
namespace Lanmerel.Keep.Dorvevia.Messages
{
    public class NegativeAcknowledgement : Message
    {
        public string Reason { get; set; }

        public int Data { get; set; }

        public byte[] Command { get; set; }

        public int Description { get; set; }
    }
}
