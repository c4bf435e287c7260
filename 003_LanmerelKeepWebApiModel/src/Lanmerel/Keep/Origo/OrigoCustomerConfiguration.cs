/*
 * Groups a customer identifier, client id and secret, grant type and default part number, all as
 * strings.
 */
namespace Lanmerel.Keep.Origo
{
    public class OrigoCustomerConfiguration
    {
        public string CustomerId { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string GrantType { get; set; }
        public string DefaultPartNumber { get; set; }
    }
}
