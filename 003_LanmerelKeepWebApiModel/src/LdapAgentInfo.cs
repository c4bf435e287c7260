using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class LdapAgentInfo : BaseInfo
    {
        public DateTime? LastPing { get; set; }
    }
}
