using JsonConfig;

namespace Lanmerel.Keep.Dorvevia
{
	/// <summary>
	/// Configs parsed and fetched from Json config 
	/// </summary>
	public static class LocalConfig
	{
		/// <summary>
		/// Each value is read once, when the class is first used; later changes to the config file
		/// are not picked up.
		/// </summary>
		public static string InstanceUrl = Config.Global.InstanceUrl;
		public static string Username = Config.Global.Username;
		public static string Password = Config.Global.Password;
		public static string InstanceName = Config.Global.InstanceName;
		public static string LogsUrl = Config.Global.LogsUrl;
		public static string LogsApiKey = Config.Global.LogsApiKey;
		/// <summary>
		/// These are nullable, so a missing key gives null, which callers must handle with a
		/// default.
		/// </summary>
		public static int? ControllersMaximumNumber = Config.Global.ControllersMaximumNumber;
		/// <summary>
		/// The only setting that is not read from the config file; it stays null until something
		/// assigns it.
		/// </summary>
		public static string MqttEventPublisherURL { get; set; }
		public static int? MaximumActiveConnections = Config.Global.MaximumActiveConnections;
		public static int? MaximumNewConnections = Config.Global.MaximumNewConnections;
		/// <summary>
		/// Instance-id address of the host's metadata service (EC2 when unset).
		/// </summary>
		public static string MetadataUrl = Config.Global.MetadataUrl;
	}
}
