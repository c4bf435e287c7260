using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class BoschPointInfo : BoschPanelPeripheralInfo
    {
        public PointStatusItem Status { get; set; }
    }
}
