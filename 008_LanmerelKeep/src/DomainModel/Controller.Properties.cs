/*
 * Adds plain controller fields: MAC address, version, time zone, optional last-update time, and a
 * disabled flag.
 */
namespace Lanmerel.Keep.DomainModel
{
    public partial class Controller
    {
        public string MacAddress { get; set; }
        public string Version { get; set; }
        public string TimeZone { get; set; }
        public System.DateTime? LastUpdatedOn { get; set; }
        public bool IsDisabled { get; set; }

    }
}
