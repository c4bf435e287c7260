using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class BoschPanelPeripheralInfo : BaseInfo
    {
        public int Index { get; set; }
        public String BoschServiceId { get; set; }
        public String BoschPanelId { get; set; }
    }
}
