/*
 * Carries a controller's identity report: its version, serial number, OEM code, MAC address and
 * DIP switch positions, plus capacity figures such as maximum cards, cards on board and total and
 * available RAM. It also holds status and TLS fields and a flag saying whether configuration is
 * needed.
 */
namespace Lanmerel.Keep.Dorvevia.Messages
{
    public class IDReport : Message
    {
        public string Version { get; set; }
        public string SerialNumber { get; set; }
        public short OEMCode { get; set; }
        public string MACAddress { get; set; }
        public bool NeedsConfiguration { get; set; }
        public short DeviceVersion { get; set; }
        public short FirmwareAdvisory { get; set; }
        public int CardsOnboard { get; set; }
        public short Status1 { get; set; }
        public short Status2 { get; set; }
        public int TLSStatus { get; set; }
        public int OperationMode { get; set; }
        public int MaximumCards { get; set; }
        public int RamSize { get; set; }
        public int AvailableRamSize { get; set; }
        public string CurrentDipSwitchPositions { get; set; }
        public string PowerUpDipSwitchPositions { get; set; }
        public int DeviceId { get; set; }
    }
}
