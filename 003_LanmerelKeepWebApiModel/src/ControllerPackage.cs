/*
 * Records a package name, an optional version marked GeneratorIgnore, and a non-nullable install
 * time that reads DateTime.MinValue when unset.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class ControllerPackage
	{
        public string? PackageName { get; set; }

        [GeneratorIgnore]
        public string? PackageVersion { get; set; }

        public DateTime InstalledOn { get; set; }
    }
}
