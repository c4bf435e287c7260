/*
 * Postal address with street, city, province, country and postal code fields, all plain strings.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class LicenseCompanyMailingAddress
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
    }
}
