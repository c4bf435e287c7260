/*
 * Describes one communication port: its name and numbers, board port, internal and network flags,
 * and a downstream device count.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class CommunicationPortDefinitionItem
	{
		public string? CommonName { get; set; }
		public int PhysicalNumber { get; set; }
		public int DriverNumber { get; set; }
		public string? BoardPort { get; set; }
		public bool IsInternal { get; set; }
		public bool IsNetwork { get; set; }
		public int NumberOfDownstreamDevices { get; set; }
	}
}
