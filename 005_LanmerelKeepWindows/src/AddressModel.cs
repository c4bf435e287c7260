/*
 * Plain postal address made of street, city, province, country and postal code strings;
 * ContactModel uses it for MailingAddress.
 */
namespace Lanmerel.Keep.Windows
{
    public class AddressModel
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
    }
}
