/*
 * Panel peripheral recording the bus a device sits on and its type.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class BoschDevice : BoschPanelPeripheral
    {
        public BoschDeviceBus Bus { get; set; }
        public BoschDeviceType DeviceType { get; set; }
    }
}
