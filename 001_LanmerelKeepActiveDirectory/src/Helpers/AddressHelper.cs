using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;

namespace Lanmerel.Keep.ActiveDirectory.Helpers
{
    /// <summary>
    /// Provides helper methods for working with person address information.
    /// </summary>
    public static class AddressHelper
    {
        /// <summary>
        /// Returns a mailing address for a person based on the type.
        /// </summary>
        public static MailingAddressInfo GetAddressByType(this PersonInfo person, string type)
        {
            // A person with no address list yields null, the same result as no matching entry.
            if (person.Addresses == null) { return null; }

            // Only the first entry whose Type matches exactly and case-sensitively is returned.
            // Later entries of the same type are ignored.
            return person.Addresses.OfType<MailingAddressInfo>().FirstOrDefault(x => x.Type == type);
        }

        /// <summary>
        /// Returns an email address for a person based on the type.
        /// </summary>
        public static EmailAddressInfo GetEmailByType(this PersonInfo person, string type)
        {
            if (person.Addresses == null) { return null; }

            return person.Addresses.OfType<EmailAddressInfo>().FirstOrDefault(x => x.Type == type);
        }

        /// <summary>
        /// Returns a phone address for a person based on the type.
        /// </summary>
        public static PhoneInfo GetPhoneByType(this PersonInfo person, string type)
        {
            if (person.Addresses == null) { return null; }

            return person.Addresses.OfType<PhoneInfo>().FirstOrDefault(x => x.Type == type);
        }

        /// <summary>
        /// Determines if all the relavant address fields have some data.
        /// </summary>
        public static bool VerifyNotEmpty(this MailingAddressInfo address)
        {
            // This returns true as soon as any one of the five fields has text. It returns false
            // only when all five are null or empty.
            return !string.IsNullOrEmpty(address.City) ||
                   !string.IsNullOrEmpty(address.Country) ||
                   !string.IsNullOrEmpty(address.PostalCode) ||
                   !string.IsNullOrEmpty(address.Province) ||
                   !string.IsNullOrEmpty(address.Street);
        }

        /// <summary>
        /// Compares the address fields of the two objects.
        /// </summary>
        /// <remarks>
        /// This is used because we cannot rely an an address key being the same for all 
        /// connetors. These connectors will pull data from multiple sources with some overlap. They 
        /// can also be unstable when it comes to the original interal order (see the ldap query, or it's strongly 
        /// rleated ldap gui) and this will, in part, lead to orders not being stable as well.
        /// </remarks>
        public static bool CompareAddresses(MailingAddressInfo currentCurrentHomeAddress, MailingAddressInfo address)
        {
            // Neither argument may be null. Type and key are not compared, so two addresses of
            // different types with the same five field values count as equal.
            return
                currentCurrentHomeAddress.Country == address.Country &&
                currentCurrentHomeAddress.City == address.City &&
                currentCurrentHomeAddress.Street == address.Street &&
                currentCurrentHomeAddress.PostalCode == address.PostalCode &&
                currentCurrentHomeAddress.Province == address.Province;
        }
    }
}
