using System;
using System.Collections.Generic;

namespace Lanmerel.Keep.WebApi.Model
{
    public class LdapQueryInfo : BaseInfo
    {
        public string HostName { get; set; }
        public string BindPath { get; set; }
        public int Port { get; set; }
        public bool UseSsl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int Frequency { get; set; }
        public string Query { get; set; }
        public Dictionary<string, string> PersonFieldsMapping { get; set; }
        public DateTime? LastSyncTime { get; set; }
        public long? LastUsnChanged { get; set; }
        public bool? DirSync { get; set; }
        public bool? PreserveCards { get; set; }
        public bool? Disabled { get; set; }
    }
}
