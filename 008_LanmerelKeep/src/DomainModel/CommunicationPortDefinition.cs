/*
 * Describes one communication port by display name, physical and driver numbers, board port label,
 * internal and network flags, and downstream device capacity.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class CommunicationPortDefinition
    {
        #region fields & properties

        public string CommonName { get; set; }
        public int PhysicalNumber { get; set; }
        public int DriverNumber { get; set; }
        public string BoardPort { get; set; }
        public bool IsInternal { get; set; }
        public bool IsNetwork { get; set; }
        public int NumberOfDownstreamDevices { get; set; }

        #endregion
    }
}
