/*
 * Describes one active port by driver number and baud rate, with an optional port number.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class ActivePortItem
    {
        public int DriverNumber { get; set; }
        public int BaudRate { get; set; }

        public int? Port { get; set; }
    }
}
