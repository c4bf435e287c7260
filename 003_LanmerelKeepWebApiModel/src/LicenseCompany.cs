/*
 * Company contact block for licensing: name, email, phone number and a mailing address.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class LicenseCompany
    {
        public string CompanyName { get; set; }
        public string EmailAddress { get; set; }
        public LicenseCompanyMailingAddress MailingAddress { get; set; }
        public string PhoneNumber { get; set; }
    }
}
