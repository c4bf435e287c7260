/*
 * Holds an attendee tied to a person and an instance scope, with at most one card assignment. The
 * asynchronous hooks validate that card against data in the same scope. BeforeAdd rejects a card
 * number or PIN code that is already taken, then gives the card a new id and the next scope
 * counter value as its record id. BeforeUpdate loads the stored attendee and refuses to remove the
 * card. When a card is first attached, it runs the add checks; otherwise it compares the stored
 * and incoming card field by field.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Card is a single assignment, while Person keeps a CardAssignments collection, so the PIN and
    /// card-number queries in BeforeUpdate search both collections.
    /// </summary>
    public class Attendee : KeepObject, IVerifyInstance
    {
        public ObjectId PersonId { get; set; }
        public CardAssignment Card { get; set; }
        public AttendeeStatus Status { get; set; }
        public DateTime? CheckedInOn { get; set; }
        public DateTime? CheckedOutOn { get; set; }

        /// <summary>
        /// Deleting an attendee needs no follow-up work, so this returns an already completed task.
        /// </summary>
        public Task AfterDelete(Repository repository)
        {
            return Task.CompletedTask;
        }

        public async Task BeforeAdd(Repository repository)
        {
            // An attendee without a card skips every check and gets no card id or record id.
            if (Card == null)
            {
                return;
            }

            // Any match returned for the scope aborts the add before ids are assigned.
            var duplicateCardNumbers = await repository.VerifyCardnumberAvailable(InstanceScopeId, new[] { Card });

            if (duplicateCardNumbers.Any()) throw new KeepException(KeepExceptionMessages.CardIsAlreadyAssigned, "Card is already assigned");

            // pin exists
            if (!string.IsNullOrEmpty(Card.PinCode))
            {
                var duplicatePinCodes = (await repository.CheckDuplicatePinCodes(InstanceScopeId.ToString(), new[] { Card.PinCode })).ToList();

                if (duplicatePinCodes.Any()) throw new KeepException(KeepExceptionMessages.DuplicatePinCode, "PIN code is already in use");
            }

            // Ids are set only after both checks pass, so a rejected card never consumes a counter
            // value.
            Card.Id = ObjectId.GenerateNewId();
            Card.RecordId = await repository.GetNextInstanceCounterAsync(InstanceScopeId);
        }

        public async Task BeforeUpdate(Repository repository)
        {
            // Loads the stored copy of this attendee by Id, which is the baseline that every rule
            // below compares against.
            var updatedAttendee = await Repository.KeepObjectFindAsync<Attendee>(Builders<Attendee>.Filter.Eq(x => x.Id, Id))
                .SingleOrDefaultAsync();

            if (updatedAttendee is null)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, $"Unable to find existing {nameof(Attendee)} object");
            }

            // A card can be ended only by moving its expiry date, never by clearing it.
            if (Card == null && updatedAttendee.Card != null)
            {
                throw new KeepException(KeepExceptionMessages.CannotDeleteCardAssignment, "Cannot delete a card assignment.  Change the Card Expiry Date");
            }

            // A card added to an attendee that had none goes through the same checks as an add.
            if (updatedAttendee.Card == null && Card != null)
            {
                await BeforeAdd(repository);
                // The stored card is null here, so there is nothing for the field comparisons
                // below to compare against.
                return;
            }

            // Comparing the JSON serializations detects a change in any field. An unchanged card
            // skips all remaining checks, including the PIN and card-number lookups.
            if (updatedAttendee.Card.ToJson() != Card.ToJson())
            {
                // encoded card number cannot change
                if (updatedAttendee.Card.EncodedCardNumber != Card.EncodedCardNumber)
                {
                    throw new KeepException(KeepExceptionMessages.CannotChangeEncodedCardNumber, "Cannot change encoded cardnumber when updating an existing card");
                }

                // when adding a card, assign sequential record number to cardassignment and save
                if (updatedAttendee.Card.RecordId != null)
                {
                    // A null incoming RecordId is not treated as a change; only a different
                    // non-null value is rejected.
                    if (Card.RecordId != null && updatedAttendee.Card.RecordId != Card.RecordId) throw new KeepException(KeepExceptionMessages.CannotChangeRecordId, "Cannot change card's recordId once it has been set");
                }
                else
                {
                    // A stored card that has no record id receives the next scope counter value on
                    // its first changed update.
                    Card.RecordId = await repository.GetNextInstanceCounterAsync(InstanceScopeId);
                }

                // A stored LastUsed always replaces the incoming value; when the stored value is
                // null, the incoming one is kept.
                if (updatedAttendee.Card.LastUsed != null)
                {
                    // copy lastUsed date into new property
                    Card.LastUsed = updatedAttendee.Card.LastUsed;
                }

                // cannot change hex value after it has been saved
                if (!string.IsNullOrEmpty(updatedAttendee.Card.HexValue) && updatedAttendee.Card.HexValue != Card.HexValue)
                {
                    throw new KeepException(KeepExceptionMessages.CannotChangeCardHexValue, "Cannot change card Hex Value when updating an existing card");
                }

                // if not hex value
                if (string.IsNullOrEmpty(updatedAttendee.Card.HexValue) && !string.IsNullOrEmpty(Card.HexValue))
                {
                    // These rules apply only when the hex value is first set, because the check
                    // above blocks any later change. Even length means whole bytes, so "0A1" fails
                    // and "0A1B" passes.
                    if ((Card.HexValue.Length % 2) != 0)
                    {
                        throw new KeepException(KeepExceptionMessages.CardHexValueNotPadded, "The Hex value for the card must be padded to an event number of characters");
                    }

                    var regex = "^[a-zA-Z0-9]+$";
                    if (!Regex.IsMatch(Card.HexValue, regex))
                    {
                        throw new KeepException(KeepExceptionMessages.CardHexValueNotValid, $"The hex string for the card does not match regex expression {regex}");
                    }
                }

                // if a pin assigned, check that there is no duplicate pin already in use
                if (!string.IsNullOrEmpty(Card.PinCode) && Card.ExpiresOn > DateTime.UtcNow)
                {
                    // Only unexpired cards count, so the PIN of an expired card can be reused.
                    var duplicatePin = await Repository.QueryFor<Person>().AnyAsync(x =>
                        x.InstanceScopeId == InstanceScopeId
                        && x.CardAssignments.Any(a => a.PinCode == Card.PinCode && a.ExpiresOn > DateTime.UtcNow));

                    if (duplicatePin)
                    {
                        throw new KeepException(KeepExceptionMessages.DuplicatePinCode, "PIN Code already in use");
                    }

                    // The Id filter leaves out this attendee, so its own PIN cannot count as a
                    // duplicate.
                    duplicatePin = await Repository.QueryFor<Attendee>().AnyAsync(x => x.Id != Id
                    && x.InstanceScopeId == InstanceScopeId
                    && x.Card.PinCode == Card.PinCode
                    && x.Card.ExpiresOn > DateTime.UtcNow);

                    if (duplicatePin)
                    {
                        throw new KeepException(KeepExceptionMessages.DuplicatePinCode, "PIN Code already in use");
                    }
                }

                // if changing expiry date and it's greater than today then cannot have duplicate card number
                if (updatedAttendee.Card.ExpiresOn != Card.ExpiresOn)
                {
                    // Card-number uniqueness is rechecked only when an expired card gets a new
                    // expiry date. For example, if the stored expiry is last month and the new one
                    // is next year, both collections are searched for a valid card with the same
                    // encoded number. This attendee's stored card is expired, so it cannot match
                    // itself.
                    if (updatedAttendee.Card.ExpiresOn <= DateTime.UtcNow)
                    {
                        var duplicateCardNumber = await Repository.QueryFor<Person>().AnyAsync(p => p.InstanceScopeId == InstanceScopeId
                        && p.CardAssignments.Any(c => c.EncodedCardNumber == Card.EncodedCardNumber
                        && c.ExpiresOn > DateTime.UtcNow));

                        if (duplicateCardNumber)
                        {
                            throw new KeepException(KeepExceptionMessages.DuplicateCardNumberInBatch, "Encoded card number already in use");
                        }

                        duplicateCardNumber = await Repository.QueryFor<Attendee>().AnyAsync(p => p.InstanceScopeId == InstanceScopeId
                          && p.Card.EncodedCardNumber == Card.EncodedCardNumber
                          && p.Card.ExpiresOn > DateTime.UtcNow);

                        if (duplicateCardNumber)
                        {
                            throw new KeepException(KeepExceptionMessages.DuplicateCardNumberInBatch, "Encoded card number already in use");
                        }
                    }
                }
            }
        }
    }
}
