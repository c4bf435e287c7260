using JsonConfig;

namespace Lanmerel.Keep.Scanner.Helpers
{
    /// <summary>
    /// Static fields initialise once, on first use of the class, so the settings file is read then
    /// and later edits to it are not picked up.
    /// </summary>
    public static class LocalConfig
    {
        public static string License = "YOUR-LICENSE-KEY";
        /// <see href="The API URL of Keep Server"/>
        public static string ApiUrl = Config.Global.ApiUrl;
        /// <see href="The instance name of Keep Sever"/>
        public static string InstanceName = Config.Global.InstanceName;
        /// <see href="The API Authorization Username"/>
        public static string Username = Config.Global.Username;
        /// <see href="The API Authorization Password"/>
        public static string Password = Config.Global.Password;
        /// <see href="The name of this scanner"/>
        public static string ScannerName = Config.Global.ScannerName;
    }
}
