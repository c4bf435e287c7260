using System;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Xunit;
using static Lanmerel.Keep.Tests.Shared.KeepServerFixture;

namespace Lanmerel.Keep.Dorvevia.Tests
{
    public partial class DriverServiceTests
    {
        [Fact]
        public async Task Card_added_to_a_person_reaches_the_controller()
        {
            var s = await Connected();
            await Eventually(() => Task.FromResult(Commands()), x => x.Contains(303));
            var before = scpSimCommandCount();
            var person = await s.Client.AddPersonAsync(s.Root, new PersonInfo { CommonName = "Card Holder", GivenName = "Card", Surname = "Holder" });

            var card = await s.Client.AddCardAssignmentAsync(person, new CardAssignmentInfo
            {
                EncodedCardNumber = 7301, DisplayCardNumber = "7301", ActiveOn = DateTime.UtcNow.AddDays(-1), ExpiresOn = DateTime.UtcNow.AddYears(1)
            });

            // No access level grants the card on this controller (readers need a licence refused here),
            // so the card command is the delete 3305 (CC_CARDDELETEI64: scp_number, then cardholder_id at 4).
            var sent = await Eventually(() => Task.FromResult(Enumerable.Range(before, scpSimCommandCount() - before).Where(i => scpSimCommand(i) == 3305).Select(i =>
            {
                var payload = new byte[16];
                scpSimCommandData(i, payload, payload.Length);
                return BitConverter.ToInt64(payload, 4);
            }).ToList()), x => x.Contains(card.EncodedCardNumber), 30);

            Assert.Contains(7301L, sent);
        }
    }
}
