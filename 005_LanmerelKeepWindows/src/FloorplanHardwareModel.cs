/*
 * One hardware item placed on a floorplan, identified by name, key and type, at X and Y
 * coordinates.
 */
namespace Lanmerel.Keep.Windows
{
    public class FloorplanHardwareModel
    {
        public string CommonName { get; set; }
        public string Key { get; set; }
        public string Type { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }
}
