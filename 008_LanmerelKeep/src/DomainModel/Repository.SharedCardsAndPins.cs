/*
 * Checks whether card numbers or PIN codes are already held within a scope, either by a person's
 * card assignments or by an attendee's card. Each method queries Person and Attendee documents in
 * that scope, pools their cards in memory, then keeps only the values that were asked about.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Nito.AsyncEx;

namespace Lanmerel.Keep.DomainModel {
    /// <summary>
    /// Data abstraction layer. Wraps the DAL implementation so the rest of the system does not have to 
    /// know the datastore/database details.
    /// </summary>
    public partial class Repository : IRepository {

        /// <summary>
        /// Returns the requested card numbers that an unexpired card in the scope already uses; an
        /// empty or null array gives an empty result without querying.
        /// </summary>
        public async Task<IEnumerable<long>> FindSharedCards(ObjectId instanceScope, CardAssignment[] data) {

            if (data == null || data.Length == 0) return Enumerable.Empty<long>();

            // The argument is an Instance id, and its InstanceScopeId is the scope that the later
            // queries filter on.
            var instance = await QueryFor<Instance>().SingleOrDefaultAsync(x => x.Id == instanceScope);
            var scope = instance.InstanceScopeId;
            // Numbers of zero or less are never sent to the database queries.
            var cardNumbers = data.Where(x => x.EncodedCardNumber > 0).Select(x => x.EncodedCardNumber).ToArray();

            var persons = await
                QueryFor<Person>().Where(
                    x => x.InstanceScopeId == scope && x.CardAssignments.Any(
                             a => cardNumbers.Contains(a.EncodedCardNumber) && 
                                  a.ExpiresOn >= DateTime.UtcNow)).ToListAsync();

            // Every assignment of each matched person is taken, not only the matching one, so the
            // join below narrows the result back to requested numbers.
            var persisted = persons.SelectMany(x => x.CardAssignments).ToList();
            var attendeeCards = await QueryFor<Attendee>()
                .Where(
                    x => x.InstanceScopeId == scope && 
                         x.Card.ExpiresOn >= DateTime.UtcNow && 
                         cardNumbers.Contains(x.Card.EncodedCardNumber))
                .Select(x => x.Card)
                .ToListAsync();

            persisted.AddRange(attendeeCards);

            // The join yields one value per matching pair: stored [5,5,7] joined with requested
            // [5,9] gives 5,5.
            return persisted.Select(c => c.EncodedCardNumber).Join(data.Select(c => c.EncodedCardNumber), e => e, d => d, (e, d) => e);
        }

        public async Task<string[]> FindSharedPINs(string folderId, string[] pinCodes) {
            if (pinCodes == null || pinCodes.Length == 0) return Enumerable.Empty<string>().ToArray();

            var persons = await
                QueryFor<Person>().Where(
                    x => x.InstanceScopeId == folderId.AsObjectId() && x.CardAssignments.Any(
                             a => pinCodes.Contains(a.PinCode) &&
                                  a.ExpiresOn > DateTime.UtcNow)).ToListAsync();

            var persistedPINs = persons.SelectMany(x => x.CardAssignments).ToList();
            var attendeesCards = await QueryFor<Attendee>()
                .Where(
                    x => x.InstanceScopeId == folderId.AsObjectId() &&
                         x.Card.ExpiresOn >= DateTime.UtcNow &&
                         pinCodes.Contains(x.Card.PinCode))
                .ToListAsync();

            persistedPINs.AddRange(attendeesCards.Select(x => x.Card));

            // Empty PINs are dropped, and Intersect removes duplicates, so each shared PIN appears
            // once.
            return persistedPINs.Select(x => x.PinCode).Where(x => !String.IsNullOrEmpty(x)).Intersect(pinCodes).ToArray();

        }
    }
}
