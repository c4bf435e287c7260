/*
 * Holds a server's type, URL and username, with no password field.
 */
namespace Lanmerel.Keep.Windows {
    public class ServerModel {
        public string Type { get; set; }
        public string Url { get; set; }
        public string Username { get; set; }
    }
}
