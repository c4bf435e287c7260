/*
 * Holds a driver number and a baud rate, with no behavior.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class ActivePort
    {
        public int DriverNumber { get; set; }
        public int BaudRate { get; set; }
    }
}
