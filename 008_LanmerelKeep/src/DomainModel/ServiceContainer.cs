/*
 * Two KeepObject types: a container with a MAC address and authenticated flag, and a module with
 * product, version and entry point.
 */
using System;

namespace Lanmerel.Keep.DomainModel
{
    public class ServiceContainer : KeepObject
    {
        public string MacAddress { get; set;}

        public bool IsAuthenticated { get; set; }
    }

    public class ServiceContainerModule : KeepObject
    {
        public string ProductName { get; set; }

        public Version Version { get; set; }

        public string EntryPointDll { get; set; }

        public string EntryPointName { get; set; }
    }
}
