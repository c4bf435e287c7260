using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class BoschDoorInfo : BoschPanelPeripheralInfo
    {
        public BoschDoorStatusItem Status { get; set; }
    }
}
