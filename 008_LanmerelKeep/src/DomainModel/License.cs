/*
 * KeepObject storing a license identifier string alongside its certificate string.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class License : KeepObject
    {
        public string LicenseIdentifier { get; set; }

        public string Certificate { get; set; }
    }
}
