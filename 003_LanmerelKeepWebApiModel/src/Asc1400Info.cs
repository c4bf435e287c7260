/*
 * Extends the port-aware controller model with a web server flag, a PIN length and typed port
 * settings.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class Asc1400Info : AcreControllerInfo
    {
        public bool WebServerEnabled { get; set; }

        public int PinLength { get; set; }

        /// <summary>
        /// Starts as an empty array, so Ports is non-null unless a caller assigns null.
        /// </summary>
        public SmartControllerPortItem[] Ports { get; set; } = new SmartControllerPortItem[0];
    }

    public class SmartControllerPortItem
    {
        public int Port { get; set; }
        public string? PortType { get; set; }
        public int Baud { get; set; }
        public string? Protocol { get; set; }
    }
}
