/*
 * Holds the per-user settings folder path and a download URL constant.
 */
using System;

namespace Lanmerel.Keep.Windows
{
    internal class Configuration
    {
        private static string SettingsFolderPrefix = $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\\Lanmerel\\";
        private static string SettingsFolderSuffix = @"\Windows\";

        /// <summary>
        /// Resolves to the roaming AppData folder followed by \Lanmerel\Keep\Windows\, and it must
        /// stay below the prefix and suffix fields because static initializers run in text order.
        /// </summary>
        public static readonly string SettingsFolder = $"{SettingsFolderPrefix}Keep{SettingsFolderSuffix}";
        public const string InstallLocation = "https://download.vendorhosting.example/keepwin";
    }
}
