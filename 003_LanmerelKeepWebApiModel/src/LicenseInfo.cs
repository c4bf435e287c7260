/*
 * License record holding a license identifier and a certificate string.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class LicenseInfo : BaseInfo 
    {
        public string LicenseIdentifier { get; set; }
        public string Certificate { get; set; }
    }
}
