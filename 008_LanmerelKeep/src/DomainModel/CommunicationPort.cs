/*
 * Pairs a physical port number with a target baud rate.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class CommunicationPort
    {
        #region fields and properties
        public int PhysicalPortNumber { get; set; }
        public int TargetBaudRate { get; set; }
        #endregion
    }
}
