/*
 * Address subtype holding postal fields, stored through the discriminator declared on Address.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class MailingAddress : Address
    {
        public string Street { get; set; }

        public string City { get; set; }

        public string Province { get; set; }

        public string Country { get; set; }

        public string PostalCode { get; set; }
    }
}
