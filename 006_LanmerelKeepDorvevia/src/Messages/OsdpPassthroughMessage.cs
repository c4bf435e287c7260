namespace Lanmerel.Keep.Dorvevia.Messages
{
    /// <summary>
    /// Represents an OSDP message (not Dorvevia formated).  Must be specific ACR that supports
    /// this transation.
    /// </summary>
    public class OsdpPassthroughMessage : Message
    {
        public int AcrNumber { get; set; }

        public int SequenceNumber { get; set; }

        public int ReaderRole { get; set; }

        public int MessageType { get; set; }

        public OsdpReplyMessageType Response { get; set; }

        public int DataLength { get; set; }

        public string Data { get; set; }
    }
}
