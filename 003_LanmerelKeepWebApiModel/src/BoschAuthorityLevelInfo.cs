using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class BoschAuthorityLevelInfo : BoschPanelPeripheralInfo
    {
        public string[] Authorities { get; set; }
    }
}
