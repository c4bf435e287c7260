/*
 * Contact details made of company, mailing address, email and phone, plus a nullable
 * IsVarInfoDisabled flag that can be true, false or null.
 */
namespace Lanmerel.Keep.Windows
{
    public class ContactModel
    {
        public bool? IsVarInfoDisabled { get; set; }
        public string CompanyName { get; set; }
        public AddressModel MailingAddress { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
    }
}
