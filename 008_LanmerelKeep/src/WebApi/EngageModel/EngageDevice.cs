/*
 * Carries one device record from the Engage web data, with every field, the timestamp included,
 * held as a string.
 */
namespace Lanmerel.Keep.WebApi.EngageModel
{
    internal class EngageDevice
    {
        public string DeviceReference { get; set; }
        public string FriendlyName { get; set; }
        public string DeviceType { get; set; }
        public string SerialNumberShort { get; set; }
        public string SerialNumberLong { get; set; }
        public string Timestamp { get; set; }
    }
}
