using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class BoschDeviceInfo : BoschPanelPeripheralInfo
    {
        public BoschDeviceBus Bus { get; set; }
        public BoschDeviceType DeviceType { get; set; }
    }
}
