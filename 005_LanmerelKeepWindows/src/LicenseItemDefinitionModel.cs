/*
 * Defines a license item by its name, public and private product codes, a MinValue and MaxValue
 * pair, and its purpose.
 */
namespace Lanmerel.Keep.Windows
{
    public class LicenseItemDefinitionModel
    {
        public string CommonName { get; set; }
        public string PublicProductCode { get; set; }

        public string PrivateProductCode { get; set; }

        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public LicenseItemPurposes LicenseItemPurpose { get; set; }
    }
}
