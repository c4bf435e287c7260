/*
 * Adds BACnet settings to Ax_Ssc: an enable flag, a device instance, a port number, an FdAddress
 * string and an FdLifeTime that may be null.
 */
namespace Lanmerel.Keep.DomainModel
{
    public partial class Ax_Ssc
    {
        #region fields and properties

        public bool EnableBacnet { get; set; }
        public int DeviceInstance { get; set; }
        public int BacnetPort { get; set; }
        public string FdAddress { get; set; }
        public int? FdLifeTime { get; set; }

        #endregion
    }
}
