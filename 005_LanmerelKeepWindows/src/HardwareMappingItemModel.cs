/*
 * Maps a peripheral address and peripheral type to a reader address, which may be null.
 */
namespace Lanmerel.Keep.Windows
{
    public class HardwareMappingItemModel
    {
        public int? ReaderAddress { get; set; }
        public int PeripheralAddress { get; set; }
        public string PeripheralType { get; set; }
    }
}
