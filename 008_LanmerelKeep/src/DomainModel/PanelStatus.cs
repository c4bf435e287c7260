/*
 * Panel state as two nullable flags: online and low battery.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class PanelStatus
    {
        public bool? IsOnline { get; set; }

        public bool? IsBatteryLow { get; set; }
    }
}
