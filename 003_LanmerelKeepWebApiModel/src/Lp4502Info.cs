/*
 * Extends the shared controller base with Bacnet and Fd network settings, an auxiliary
 * authentication module setting and an optional array of installed packages.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class Lp4502Info : DorveviaControllerInfo
	{
		public bool EnableBacnet { get; set; }
		public int DeviceInstance { get; set; }

		public int BacnetPort { get; set; }
		public string? FdAddress { get; set; }
		public int? FdLifeTime { get; set; }

		public AuxAuxiliaryAuthenticationModule AuxAuxiliaryAuthenticationModule { get; set; }
		public ControllerPackage[]? InstalledPackages { get; set; }
	}
}
