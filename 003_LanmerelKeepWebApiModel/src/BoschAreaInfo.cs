using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class BoschAreaInfo : BoschPanelPeripheralInfo
    {
        public AreaStatusItem Status { get; set; }
    }
}
