namespace Lanmerel.Keep.Dorvevia.Messages
{
    public class PackageInfoMessage : Message
    {
        public string PackageName { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Dorvevia Supports this as C++ Large Integer type
        /// 100-nanosecond intervals from January 1, 1601 UTC
        /// </summary>
        public long InstallationDate { get; set; }
    }
}
