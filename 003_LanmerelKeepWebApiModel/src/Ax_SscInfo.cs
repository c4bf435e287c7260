/*
 * Adds Bacnet settings, a port, an Fd address and a nullable Fd lifetime to the shared controller
 * base.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class Ax_SscInfo : DorveviaControllerInfo
	{
		public bool EnableBacnet { get; set; }
		public int DeviceInstance { get; set; }

		public int BacnetPort { get; set; }
		public string? FdAddress { get; set; }
		public int? FdLifeTime { get; set; }
	}
}
