/*
 * Stores a person's names, addresses, card assignments and elevator settings, each starting as an
 * empty array. Before the person is added, duplicate card numbers among still-valid cards are
 * rejected. After the person is deleted, every Attendee whose PersonId matches the person's Id is
 * removed.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public class Person : KeepObject, IVerifyInstance
    {
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public Address[] Addresses { get; set; } = new Address[0];
        public CardAssignment[] CardAssignments { get; set; } = new CardAssignment[0];
        public ElevatorUserSettings[] ElevatorUserSettings { get; set; } = new ElevatorUserSettings[0];

        public Task BeforeAdd(Repository repository)
        {
            // Only cards that expire after now are counted. Two cards numbered 123 that both
            // expire next year throw, but an expired card and an active card with that number
            // pass.
            var checkCards = CardAssignments?
                .Where(x => x.ExpiresOn > System.DateTime.UtcNow)
                .GroupBy(x => x.EncodedCardNumber)
                .Where(g => g.Count() > 1);
            // If CardAssignments is null, the ?. chain gives null, so the add goes ahead without
            // any check.
            if (checkCards != null && checkCards.Any())
            {
                throw new KeepException(KeepExceptionMessages.DuplicateCardNumberInPerson, "Duplicate card numbers detected");
            }

            return Task.CompletedTask;
        }

        public async Task AfterDelete(Repository repository)
        {
            await Repository.KeepObjects.OfType<Attendee>().DeleteManyAsync(Builders<Attendee>.Filter.Eq(x => x.PersonId, Id));
        }

        public Task BeforeUpdate(Repository repository)
        {
            return Task.CompletedTask;
        }
    }
}
