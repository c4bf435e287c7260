/*
 * Holds a package name, a package version and the time of installation.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class ControllerPackage
    {
        public string PackageName { get; set; }
        public string PackageVersion { get; set; }
        public System.DateTime InstalledOn { get; set; }
    }
}
