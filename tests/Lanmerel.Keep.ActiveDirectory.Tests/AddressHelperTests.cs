using Lanmerel.Keep.ActiveDirectory.Helpers;
using Lanmerel.Keep.WebApi.Model;
using Xunit;

namespace Lanmerel.Keep.ActiveDirectory.Tests
{
    public class AddressHelperTests
    {
        [Fact]
        public void GetAddressByType_returns_the_first_address_of_that_exact_type()
        {
            var work = new MailingAddressInfo { Type = "Work", City = "A" };
            var person = new PersonInfo
            {
                Addresses = new AddressInfo[] { new EmailAddressInfo { Type = "Home", MailTo = "a@b.c" }, new MailingAddressInfo { Type = "home", City = "X" }, work, new MailingAddressInfo { Type = "Work", City = "B" } }
            };

            Assert.Same(work, person.GetAddressByType("Work"));
            Assert.Null(person.GetAddressByType("Home"));
            Assert.Equal("a@b.c", person.GetEmailByType("Home").MailTo);
        }

        [Fact]
        public void An_address_is_empty_only_when_all_five_fields_are_and_the_type_is_not_compared()
        {
            Assert.False(new MailingAddressInfo { Type = "Home" }.VerifyNotEmpty());
            Assert.True(new MailingAddressInfo { PostalCode = "12345" }.VerifyNotEmpty());
            Assert.True(AddressHelper.CompareAddresses(new MailingAddressInfo { Type = "Home", City = "X" }, new MailingAddressInfo { Type = "Work", City = "X" }));
            Assert.False(AddressHelper.CompareAddresses(new MailingAddressInfo { City = "X" }, new MailingAddressInfo { City = "X", Street = "1 Main St" }));
        }
    }
}
