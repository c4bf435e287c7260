using System;
using MongoDB.Bson.Serialization.Attributes;

namespace Lanmerel.Keep.WebApi.Model
{
    [BsonKnownTypes(typeof(MailingAddressInfo), typeof(EmailAddressInfo), typeof(PhoneInfo))]
    public class AddressInfo : Item
    {
        public bool IsPrivate { get; set; }
        public string Type { get; set; }
        public String Key { get; set; }
    }

    public class MailingAddressInfo : AddressInfo
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
    }

    public class EmailAddressInfo : AddressInfo
    {
        public string MailTo { get; set; }
    }

    public class PhoneInfo : AddressInfo
    {
        public string Number { get; set; }
    }
}
