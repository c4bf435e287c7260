using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class ServiceContainerInfo : BaseInfo
    {
        public string MacAddress { get; set; }
        public bool IsAuthenticated { get; set; }
    }

    public class ServiceContainerModuleInfo : BaseInfo
    {
        public string ProductName { get; set; }
        public Version Version { get; set; }
        public string EntryPointDll { get; set; }
        public string EntryPointName { get; set; }
        public String VersionString { get; set; }
    }
}
