namespace Lanmerel.Keep.ActiveDirectory.Models
{
    /// <summary>
    /// Connection settings for the hub. The values are plain strings and nothing here checks or
    /// fills them.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Hub Url
        /// </summary>
        public string InstanceUrl { get; set; }

        /// <summary>
        /// Hub Username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Hub Password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Hub InstanceName
        /// </summary>
        public string InstanceName { get; set; }
    }
}
