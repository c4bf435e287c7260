using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class BoschUserInfo : BoschPanelPeripheralInfo
    {
        public string UserName { get; set; }
        public string PassCode { get; set; }
        public int UserWindowGroup { get; set; }
    }
}
