using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class BoschServiceInfo : BaseInfo
    {
        public string SerialNumber { get; set; }
        public DateTime? LastPing { get; set; }
    }
}
