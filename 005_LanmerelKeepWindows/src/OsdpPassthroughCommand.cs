using Lanmerel.Keep.Dorvevia.Models;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// This class is used for the OSDP Passthrough command UI to File -> Devices
    /// </summary>
    public class OsdpPassthroughCommand {

        /// <summary>
        /// The the replay sequence number that the command will use.
        /// </summary>
        public int SequenceNumber { get; set; }

        /// <summary>
        /// The OSDP message type that the command will use.
        /// </summary>
        public OsdpMessageType MessageType { get; set; }

        /// <summary>
        /// The data or payload, represented in hex bytes, that the command will send to the device.
        /// </summary>
        public string Data { get; set; }
    }
}
