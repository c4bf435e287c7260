using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System;
using System.Collections.Generic;
using REST = System.Net;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Origo;
using System.Security.Cryptography;
using Serilog;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository  : IRepository
    {
#if false // other version (EventActionMaps): Repository.Users.cs holds RemoveOrigoConfigurationAsync
        public async Task<bool> RemoveOrigoConfigurationAsync(ObjectId instanceId)
        {
            // Matches only when the stored object is an Instance whose Id equals instanceId; if no
            // document matches, nothing changes and the method still returns true.
            var filter = Builders<KeepObject>.Filter.Eq(s => ((Instance)s).Id, instanceId);                        
            // Removes only the EventActionMaps entries flagged AsPushEvent, so entries that are
            // not push events stay on the instance.
            var update = Builders<KeepObject>.Update.PullFilter("EventActionMaps", Builders<EventActionMap>.Filter.Eq(i=>i.AsPushEvent, true));
            await Repository.KeepObjects.UpdateOneAsync(filter, update);
            return true;
        }
#endif

        public async Task<string> GetOrigoAccessTokenAsync(ObjectId instanceScopeId)
        {            
            // SingleAsync throws when no token is stored for this scope and also when more than
            // one is, so callers never get a null token from here.
            var accessToken = await OrigoAccessTokens.Find(a => a.InstanceScopeId == instanceScopeId).SingleAsync();
            return accessToken.AccessToken;
        }
        public async Task SetOrigoAccessTokenAsync(ObjectId instanceScopeId, string access_token)
        {
            var filter = Builders<OrigoAccessToken>.Filter.Eq(x => x.InstanceScopeId, instanceScopeId);
            // Each write resets the expiry to one hour from now, whatever the token's real
            // lifetime is.
            var update = Builders<OrigoAccessToken>.Update.Set(x => x.AccessToken, access_token)
                                                          .Set(x => x.ExpiresOn, DateTime.UtcNow.AddHours(1.0))
                                                          .SetOnInsert(x => x.Id, ObjectId.GenerateNewId());
                                                              
            var options = new UpdateOptions { IsUpsert = true };
            // The result is not used, but this runs before the upsert, so if the lookup throws, no
            // token is written.
            await SingleByIdAsync<Instance>(instanceScopeId, ORIGOADMINACTION);
            await OrigoAccessTokens.UpdateOneAsync(filter, update, options);
        }

        public async Task AddOrigoMappingAsync(Person person, OrigoDataBase value)
        {
            // AnyEq on the "_t" discriminator matches when the type name appears anywhere in it,
            // including when "_t" is stored as an array of class names for a type hierarchy.
            var filter = Builders<OrigoMapping>.Filter.And(Builders<OrigoMapping>.Filter.AnyEq("OrigoData._t", value.GetType().Name),
                                                           Builders<OrigoMapping>.Filter.Eq(x => x.InstanceScopeId, person.InstanceScopeId),
                                                           Builders<OrigoMapping>.Filter.Eq(x => x.OrigoData.id, value.id)
                                                          );
            // Renders the query text only for the debug log below; it is not executed here.
            var query = OrigoMappings.Find(filter).ToString();
            Log.Debug("{module} trying to add {personId} {instanceScopeId} {@value}. Query: {query}", nameof(AddOrigoMappingAsync), person.Id.ToString(), person.InstanceScopeId.ToString(), value, query);
            // Delete-then-insert keeps at most one mapping per type, scope and provider id. The
            // two calls are separate, so the replacement is not atomic.
            var deleteResult = await OrigoMappings.DeleteManyAsync(filter);
            Log.Debug("{module} Delete Result {@result}", nameof(AddOrigoMappingAsync), deleteResult);
            // The new mapping takes its scope from the person, so the scope stays consistent with
            // the delete filter above.
            await OrigoMappings.InsertOneAsync(new OrigoMapping { Id = ObjectId.GenerateNewId(),  PersonId = person.Id, InstanceScopeId = person.InstanceScopeId, AsAt = DateTime.UtcNow, OrigoData = value });
        }

        public async Task<(bool success, long userId, string errorMessage)> GetOrigoUserIdForPersonAsync(Person person)
        {                      
            // Only mappings of type OrigoUser whose status is "ACTIVE" count. A mapping with any
            // other status is treated as if there were no mapping.
            var filter = Builders<OrigoMapping>.Filter.And(Builders<OrigoMapping>.Filter.Eq(x => x.PersonId, person.Id),
                                                           Builders<OrigoMapping>.Filter.Eq(x => x.InstanceScopeId, person.InstanceScopeId),
                                                           Builders<OrigoMapping>.Filter.AnyEq("OrigoData._t", nameof(OrigoUser)),
                                                           Builders<OrigoMapping>.Filter.Eq("OrigoData.status", "ACTIVE")
                                                          );
            try
            {
                // SingleOrDefaultAsync throws if more than one ACTIVE user mapping matches. The
                // catch below turns that into a failed result instead of letting it propagate.
                var userId = (await OrigoMappings.Find(filter).SingleOrDefaultAsync())?.OrigoData.id;
                if (userId.HasValue)
                    return (true, userId.Value, null);
                else
                    return (false, 0, "No ACTIVE user found for person");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to find UserId for person");
                return (false, 0, $"Unexpected error {ex.Message} in GetOrigoUserIdForPersonAsync");
            }
        }
        /// <summary>
        /// Returns false with the exception type and message instead of throwing, including when no
        /// mapping matches.
        /// </summary>
        public async Task<(bool success, OrigoMapping mapping, string errorMessage)> UpdateOrigoIdMappingFor(ObjectId instanceScopeId, long origoId, string type, string status)
        {
            try
            {
                // Unlike AddOrigoMappingAsync, this filter uses the stored "_id" element of
                // OrigoData and string field names rather than expressions.
                var filter = Builders<OrigoMapping>.Filter.And(Builders<OrigoMapping>.Filter.Eq("InstanceScopeId", instanceScopeId),
                                                               Builders<OrigoMapping>.Filter.AnyEq("OrigoData._t", type),
                                                               Builders<OrigoMapping>.Filter.Eq("OrigoData._id", origoId)
                                                               );
                var update = Builders<OrigoMapping>.Update.Set(x => x.AsAt, DateTime.UtcNow)
                                                          .Set("OrigoData.status", status);
                // UpdateOneAsync changes no document when none matches. The SingleAsync read below
                // then throws, so a missing mapping ends up as a failed result.
                await OrigoMappings.UpdateOneAsync(filter, update);
                // The result is re-read with the same filter. The status filter is not part of it,
                // so the update cannot make the document drop out of the filter.
                var result = await OrigoMappings.Find(filter).SingleAsync();
                return (true, result, null);
            }
            catch (Exception ex)
            {
                return (false, null, $"{ex.GetType().Name} {ex.Message}");
            }

        }

        public async Task<(bool success, string errorMessage)> AddOrigoCallbackRegistrationMapping(string customerId, string location)
        {           
            try
            {
                // Upserts keyed on CustomerId, so each customer keeps one registration, and a
                // repeat call only replaces Location.
                var filter = Builders<OrigoCallbackRegistrationMapping>.Filter.Eq(x => x.CustomerId, customerId);
                // The Id is generated on every call but is only stored when the upsert inserts.
                var id = ObjectId.GenerateNewId();
                var update = Builders<OrigoCallbackRegistrationMapping>.Update.Set(x => x.Location, location)
                                                                              .SetOnInsert(x => x.Id, id);                                                             
                await OrigoCallbackRegistrationMappings.UpdateOneAsync(filter, update, new UpdateOptions { IsUpsert = true });
                return (true, null);
            }
            catch (Exception ex)
            {
                return (false, $"{ex.GetType().Name} {ex.Message}");
            }
           
        }

        public async Task<(bool success, string errorMessage)> RemoveOrigoCallbackRegistrationMapping(string customerId)
        {
            try
            {
                // Deleting a customer with no registration still reports success.
                await OrigoCallbackRegistrationMappings.DeleteOneAsync(x => x.CustomerId == customerId);
                return (true, null);
            }
            catch (Exception ex)
            {
                return (false,  $"{ex.GetType().Name} {ex.Message}");
            }
        }

        public async Task<(bool success, string callbackLocation, string errorMessage)> GetOrigoCallbackRegistrationLocation(string customerId)
        {
            try
            {
                // SingleOrDefaultAsync throws if several registrations share a CustomerId; that
                // case is reported as a failure by the catch.
                var result = await OrigoCallbackRegistrationMappings.Find(x => x.CustomerId == customerId).SingleOrDefaultAsync();
                if (result == null)
                    return (false, null, $"Callback Registration for customer {customerId} not found");
                else
                    return (true, result.Location, null);
            }
            catch (Exception ex)
            {
                return (false, null, $"{ex.GetType().Name} {ex.Message}");
            }
        }

        public async Task<Person> GetPersonByEmailAddressAsync(string folderId, string emailAddress)
        {
            // ElemMatch requires one address element to be an EmailAddress with this exact MailTo.
            // The comparison is exact, with no case folding.
            var query = (await GetInFolderAsync<Person>(Collections.KeepObjects, folderId, true, false, false, false, false,
                Builders<Person>.Filter.ElemMatch(x => x.Addresses, new BsonDocument { { "_t", "EmailAddress" }, { "MailTo", emailAddress } })));

            // SingleOrDefaultAsync throws if two people in the folder share the address, instead
            // of picking one.
            var person = await query.SingleOrDefaultAsync();

            if (person == null)
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, string.Format("Unable to find person by {0}", emailAddress));

            return person;
        }
        public async Task<Person> GetPersonByActiveCardAsync(string folderId, long cardNumber)
        {
            // ElemMatch requires the same card assignment to have this number and a future expiry.
            // A person with an expired card of this number and a live card of another number is
            // not matched.
            var personFilter = Builders<Person>.Filter.ElemMatch(x => x.CardAssignments, x => x.EncodedCardNumber == cardNumber && x.ExpiresOn > DateTime.UtcNow);

            var personQuery = await GetInFolderAsync<Person>(Collections.KeepObjects, folderId, true, false, false, false, false, personFilter);
            var foundPerson = await personQuery.SingleOrDefaultAsync();

            if (foundPerson != null)
                return foundPerson;

            // Attendee cards are checked only when no person holds the card directly. In that case
            // the attendee's linked person is returned.
            var attendeeFilter = Builders<Attendee>.Filter.And(Builders<Attendee>.Filter.Eq(x => x.Card.EncodedCardNumber, cardNumber), Builders<Attendee>.Filter.Gt(x => x.Card.ExpiresOn, DateTime.UtcNow));

            var attendeeQuery = (await GetInFolderAsync<Attendee>(Collections.KeepObjects, folderId, true, false, false, false, false, attendeeFilter));
            var foundAttendee = await attendeeQuery.SingleOrDefaultAsync();

            if (foundAttendee != null)
                return await SingleByIdAsync<Person>(foundAttendee.PersonId, Actions.Read);

            throw new KeepException(KeepExceptionMessages.ObjectNotFound, string.Format("Unable to find person by cardNumber {0}", cardNumber));
        }

        /// <summary>
        /// The same rule applies as for card numbers, but the match is on RecordId. The not-found
        /// message reports the record id in the card-number wording.
        /// </summary>
        public async Task<Person> GetPersonByActiveCardRecordIdAsync(string folderId, int recordId)
        {
            var personFilter = Builders<Person>.Filter.ElemMatch(x => x.CardAssignments, x => x.RecordId == recordId && x.ExpiresOn > DateTime.UtcNow);
            var personQuery = await GetInFolderAsync<Person>(Collections.KeepObjects, folderId, true, false, false, false, false, personFilter);
            var foundPerson = await personQuery.SingleOrDefaultAsync();
            
            if (foundPerson == null)
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, string.Format("Unable to find person by cardNumber {0}", recordId));
            return foundPerson;
        }

        public async Task<Address> AddAddress(string folderId, string id, Address data)
        {
            var person = await SingleByIdAsync<Person>(id, Actions.Update);
            // A fresh Id is assigned before saving. It becomes the address key used by
            // UpdateAddress and DeleteAddress.
            data.Id = ObjectId.GenerateNewId();
            await KeepObjects.OfType<Person>().UpdateOneAsync
                (
                Builders<Person>.Filter.Eq(p => p.Id, person.Id),
                Builders<Person>.Update.AddToSet(p => p.Addresses, data)
                );
            return data;
        }

        public async Task<T> DeleteObjectAsync<T>(string folderId, string id) where T : KeepObject
        {
            // The object is only flagged as deleted, not removed. Linked objects are then removed
            // using the Id returned by the flag update.
            T deleted = await SetDeletedFlagAsync<T>(folderId, id, true);
            await RemoveAllLinkedObjectAsync(deleted.Id);
            return deleted;
        }


        public async Task UpdateAddress(string folderId, string id, string addressKey, Address data)
        {
            Person person = await SingleByIdAsync<Person>(id, Actions.Update);

            // The key must name an existing address before the positional update, otherwise the
            // update below would match nothing and succeed silently.
            if (string.IsNullOrEmpty(addressKey) || (person.Addresses.All(x => x.Id != addressKey.AsObjectId())))
                throw new ArgumentOutOfRangeException("addressKey", "unable to find address by addressKey");

            Address address = person.Addresses.SingleOrDefault(x => x.Id == addressKey.AsObjectId());

            // The ElemMatch in the filter is required for the positional operator, written as
            // Addresses.FirstMatchingElement() (the positional $), to know which element to replace with data.
            await KeepObjects.OfType<Person>().UpdateOneAsync
                (
                Builders<Person>.Filter.And(
                    Builders<Person>.Filter.Eq(p => p.Id, person.Id),
                    Builders<Person>.Filter.ElemMatch(p => p.Addresses, value => value.Id == address.Id)
                    ),
                Builders<Person>.Update.Set(p => p.Addresses.FirstMatchingElement(), data)
                );
        }

        public async Task<Address> DeleteAddress(string folderId, string id, string addressKey)
        {
            Person person = await SingleByIdAsync<Person>(id, Actions.Update);

            if (string.IsNullOrEmpty(addressKey) || (person.Addresses.All(x => x.Id != addressKey.AsObjectId())))
                throw new ArgumentOutOfRangeException("addressKey", "unable to find address by addressKey");

            Address address = person.Addresses.SingleOrDefault(x => x.Id == addressKey.AsObjectId());

            await KeepObjects.OfType<Person>().UpdateOneAsync
                (
                Builders<Person>.Filter.And(
                    Builders<Person>.Filter.Eq(p => p.Id, person.Id)
                    ),
                Builders<Person>.Update.Pull(p => p.Addresses, address)
                );
            return address;
        }

#if false // other version (Integration, FacilityCode, LastUsedItems): Repository.Users.cs holds AddCardAssignment
        public async Task<ObjectId> AddCardAssignment(string folderId, string id, CardAssignment data)
        {
            Person person = await SingleByIdAsync<Person>(id, Actions.Update);
           
            // Integration defaults fill any fields the caller left unset below.
            Integration integration = await SingleByIdAsync<Integration>(person.IntegrationId, Actions.IntegrationDefaults);

            data.Id = ObjectId.GenerateNewId();
            // Zero means that no facility code was supplied, so it is replaced by the integration
            // default.
            if (data.FacilityCode == 0)
                data.FacilityCode = integration.DefaultFacilityCode;
            // The stored number is the card number XORed with PublicValue. For example, 5 ^ 3 = 6,
            // and XOR with the same value gives back the original number: 6 ^ 3 = 5. Lookups by
            // card use this encoded value.
            data.EncodedCardNumber = data.CardNumber ^ integration.PublicValue;
            data.IssueLevel = 1;
            // A per-card override wins over the integration's default use count. For example, an
            // override of 3 gives 3 even if the default is 10.
            data.UseCount = data.UseCountOverride.GetValueOrDefault(integration.DefaultCardUseCount);
            // DateTime.MinValue is treated as "not supplied".
            if (data.StartsOn == DateTime.MinValue)
                data.StartsOn = DateTime.UtcNow;
            if (data.ExpiresOn == DateTime.MinValue)
                data.ExpiresOn = integration.DefaultExpirationDate;
            if (data.AccessLevelGroups == null)
                data.AccessLevelGroups = new List<AccessLevelGroup>();

            var instance = await GetInstanceAsync();
            
            // CardType validation applies only when the instance defines some card types. With
            // none defined, any facility and bit length is accepted.
            if (instance.CardTypes.Any())
            {
                var matchingCardTypes = instance.CardTypes.Where(x => x.FacilityCode == data.FacilityCode && 
                                                                 x.Bitcount == data.BitLength);

                if (!matchingCardTypes.Any())
                {
                    throw new KeepException($"This facility has CardTypes defined and no CardType exists with " +
                                            $"facility {data.FacilityCode} and bitcount {data.BitLength}");
                }
            }
                       
            // Notes are stored encrypted. Empty or null notes are left as they are.
            if (!string.IsNullOrEmpty(data.CardNotes))
                data.CardNotes = Utilities.StringCipher.Encrypt(data.CardNotes);
            
            var lastUsedItem = new LastUsedItem
            {
                Date = null,
                Note = "New Card Added",
                UpdateTime = DateTime.UtcNow,
                Type = LastUsedTypes.CardAssignment,
                EncodedCardNumber = data.EncodedCardNumber,
                TriggerName = new TriggerName(string.Empty, string.Empty, string.Empty),
                ActionName = new ActionName(string.Empty, string.Empty, string.Empty),
                FacilityCode = data.FacilityCode,
                IpAddress = string.Empty                            
            };
                                 
            // The card and its "New Card Added" history entry are written in a single update of
            // the person document.
            await KeepObjects.OfType<Person>().UpdateOneAsync
                (
                Builders<Person>.Filter.Eq(p => p.Id, person.Id),
                Builders<Person>.Update
                .AddToSet(p => p.CardAssignments, data)
                .Push(p => p.LastUsedItems, lastUsedItem)
                );                       
                
            return data.Id;
        }
#endif

       
        /// <summary>
        /// Returns those supplied encoded numbers that are already on any person's card in the
        /// instance scope. Attendee cards are not checked. An empty result means all are free.
        /// </summary>
        public async Task<IEnumerable<long>> VerifyCardnumberAvailable(ObjectId instanceScope, CardAssignment[] data)
        {
            var result = data.Select(x => x.EncodedCardNumber).ToList();
                      
            var match0 = new BsonDocument { { "$match", new BsonDocument { { "InstanceScopeId", instanceScope }, { "_t", "Person" }, { "IsDeleted", false } } } };

            var unwind = new BsonDocument { { "$unwind", "$CardAssignments" } };

            var projection = new BsonDocument { { "$project", new BsonDocument { { "_id", 0 }, { "CardAssignments", 1 } } } };

            var pipeline = new[] { match0, unwind, projection };

            // The whole unwound card list of the scope is loaded into memory and filtered there.
            var cardAssignments =  (await KeepObjects.Aggregate<JoinPersonCardAssignment>(pipeline).ToListAsync()).Select(x => x.CardAssignments);
            
            var queryResult = cardAssignments.Where(x => result.Contains(x.EncodedCardNumber));

            // A number appears once for each card that holds it, so the output may repeat values.
            return queryResult.Select(x => x.EncodedCardNumber);
        }

        public async Task<string[]> CheckDuplicatePinCodes(string folderId, string[] pinCodes)
        {
            var instance = await GetInstanceAsync();

            // using aggregate to find all cards where CardType = PIN and PinCode has a value in pinCodes
            var aggregatePipeline = new[]
            {
                        new BsonDocument("$match", new BsonDocument { {"InstanceScopeId", instance.Id }, { "_t", "Person" }, { "IsDeleted", false } }),
                        new BsonDocument("$unwind", "$CardAssignments"),
                        new BsonDocument("$match", new BsonDocument { { "CardAssignments.CardType", "Pin" }, { "CardAssignments.PinCode", new BsonDocument { { "$in", new BsonArray(pinCodes) } } } } )
            };

            var queryResult = await KeepObjects
                                        .AggregateAsync<JoinPersonCardAssignment>(aggregatePipeline, new AggregateOptions { BatchSize = 100 });

            // getting the list of pin codes that exist in the result
            var joinPersonCardsResult = await queryResult.ToListAsync();
            // The output keeps input order, and a code supplied twice appears twice if it is
            // taken.
            var duplicates = pinCodes.Where(p => joinPersonCardsResult.Any(r => r.CardAssignments.PinCode == p));
            return duplicates.ToArray();
        }

        public async Task UpdateCardAssignment(string folderId, string id, string cardAssignmentKey, CardAssignment data)
        {
            Person person = await SingleByIdAsync<Person>(id, Actions.Update);

            // Triggers run before the key check, so validation failures are reported even for an
            // unknown card key.
#if false // other version (TriggerSubscriptionHelper)
            var triggerSubscriptionEventProcessors = await TriggerSubscriptionHelper.InvokeTriggers(folderId, id, EventTypes.OnCardChanged, person, data);
            if (triggerSubscriptionEventProcessors.Any(x => x.IsSuccess == false))
                throw new KeepException("Cannot add card beyond access end date", new { validationErrors = triggerSubscriptionEventProcessors.Where(x => x.IsSuccess == false)});
#endif

            // The key must match an existing card so that the positional update below targets a
            // real element.
            if (string.IsNullOrEmpty(cardAssignmentKey) || (person.CardAssignments.All(x => x.Id != cardAssignmentKey.AsObjectId())))
                throw new ArgumentOutOfRangeException("cardAssignmentKey", "unable to find card assignment by cardAssignmentKey");

            CardAssignment cardAssignment = person.CardAssignments.SingleOrDefault(x => x.Id == cardAssignmentKey.AsObjectId());

#if false // other version (CardNotes, Utilities.StringCipher)
            if (!string.IsNullOrEmpty(data.CardNotes))
                data.CardNotes = Utilities.StringCipher.Encrypt(data.CardNotes);
#endif

            await KeepObjects.OfType<Person>().UpdateOneAsync
                (
                Builders<Person>.Filter.And(
                    Builders<Person>.Filter.Eq(p => p.Id, person.Id),
                    Builders<Person>.Filter.ElemMatch(p => p.CardAssignments, value => value.Id == cardAssignment.Id)
                    ),
                Builders<Person>.Update.Set(p => p.CardAssignments.FirstMatchingElement(), data)
                );
        }

        public async Task UpdateCardUseCount(string folderId, string id, string cardAssignmentKey)
        {
            Person person = await SingleByIdAsync<Person>(id, Actions.Update);

            if (string.IsNullOrEmpty(cardAssignmentKey) || (person.CardAssignments.All(x => x.Id != cardAssignmentKey.AsObjectId())))
                throw new ArgumentOutOfRangeException("cardAssignmentKey", "unable to find card assignment by cardAssignmentKey");

            CardAssignment oldCardAssignment = person.CardAssignments.SingleOrDefault(x => x.Id == cardAssignmentKey.AsObjectId());

            await KeepObjects.OfType<Person>().UpdateOneAsync
                (
                Builders<Person>.Filter.And(
                    Builders<Person>.Filter.Eq(p => p.Id, person.Id),
                    Builders<Person>.Filter.ElemMatch(p => p.CardAssignments, value => value.Id == oldCardAssignment.Id)
                    ),
                Builders<Person>.Update.Inc(p => p.CardAssignments.FirstMatchingElement().CurrentUseCount, 1)
                );
        }

    public async Task UpdateLastUsedAsync(ObjectId personId, long encodedCardNumber, LastUsedItem lastUsedItem)
    {
        // The last use is written only if the person holds a card with this encoded number;
        // otherwise nothing is written.
        await KeepObjects.OfType<Person>().UpdateOneAsync
        (
            Builders<Person>.Filter.And(
                Builders<Person>.Filter.Eq(p => p.Id, personId),
                Builders<Person>.Filter.ElemMatch(p => p.CardAssignments, value => value.EncodedCardNumber == encodedCardNumber)),
            Builders<Person>.Update.Set(p => p.CardAssignments.FirstMatchingElement().LastUsed, lastUsedItem)
        );
    }
       
        public async Task<ElevatorUserSettings> AddElevatorUserSettings(string folderId, string id, ElevatorUserSettings data)
        {
            var person = await SingleByIdAsync<Person>(id, Actions.Update);

            // ObjectId.Empty means that no controller was supplied.
            if (data.ControllerId == ObjectId.Empty)
                throw new KeepException(KeepExceptionMessages.MissingControllerLink, "Controller Id must be supplied when adding ElevatorUserSettings");

            // There is at most one settings entry per controller for each person.
            if (person.ElevatorUserSettings.Any(x => x.ControllerId == data.ControllerId))
                throw new KeepException(KeepExceptionMessages.DuplicateElevatorUserSettingForController, "Duplicate Elevator User Setting identified for this controller");

            await KeepObjects.OfType<Person>().UpdateOneAsync
                (
                Builders<Person>.Filter.Eq(p => p.Id, person.Id),
                Builders<Person>.Update.AddToSet(p => p.ElevatorUserSettings, data)
                );

            return data;
        }

        public async Task UpdateElevatorUserSettings(string folder, string id, ElevatorUserSettings data)
        {
            var person = await SingleByIdAsync<Person>(id, Actions.Update);

            if (data.ControllerId == ObjectId.Empty)
                throw new KeepException(KeepExceptionMessages.MissingControllerLink, "Controller Id must be supplied when adding ElevatorUserSettings");

            // Update requires an existing entry for the controller. That check throws when none
            // exists, under the duplicate error code.
            if (!person.ElevatorUserSettings.Any(x => x.ControllerId == data.ControllerId))
                throw new KeepException(KeepExceptionMessages.DuplicateElevatorUserSettingForController, "Duplicate Elevator User Setting identified for this controller");

            var filter = Builders<Person>.Filter.And(
                Builders<Person>.Filter.Eq(p => p.Id, person.Id),
                Builders<Person>.Filter.ElemMatch(p => p.ElevatorUserSettings, x => x.ControllerId == data.ControllerId)
                );

#if false // other version (ElevatorUserSettings.TimeProfiles, Person.TimeProfiles)
            if (data.TimeProfiles != null && data.TimeProfiles.Any())
            {
                var timeProfileIds = data.TimeProfiles.Select(x => x.TimeProfileId).Distinct().ToArray();
                // Comparing the distinct count detects repeated time profile ids. For example, ids
                // [a, a, b] give 2 distinct ids against 3 entries.
                if (timeProfileIds.Count() != data.TimeProfiles.Count())
                    throw new KeepException(KeepExceptionMessages.DuplicateTimeProfileLink, "Duplicate reference to time profiles on this elevator setting");

                // Loading the controller with the person id enforces the link check before the
                // update. Its value is not used afterwards.
                var controller = await SingleByIdAsync<Controller>(data.ControllerId, id);
                var timeProfiles = person.TimeProfiles?.Where(x => timeProfileIds.Contains(x.Id));
                // Every referenced time profile must belong to this person; the error lists the
                // missing ids.
                if ((timeProfiles == null) || (timeProfiles.Count() != timeProfileIds.Count()))
                {
                    var timeProfilesFound = timeProfiles?.Select(x => x.Id) ?? Enumerable.Empty<ObjectId>();
                    timeProfileIds = timeProfileIds.Where(x => !timeProfilesFound.Contains(x)).ToArray();
                    throw new KeepException(KeepExceptionMessages.InvalidControllerLink,
                        $"Supplied Time Profile ids {string.Join(",", timeProfileIds)} not found as part of this person's time profiles");
                }
            }
#endif

            // The positional update replaces the entry whose ControllerId matched in the filter.
            var update = Builders<Person>.Update.Set(x => x.ElevatorUserSettings.FirstMatchingElement(), data);
            await KeepObjects.OfType<Person>().UpdateOneAsync(filter, update);
        }

        public async Task<ElevatorUserSettings> DeleteElvatorUserSettings(string folder, string id, string controllerKey)
        {
            Person person = await SingleByIdAsync<Person>(id, Actions.Update);

            if (string.IsNullOrEmpty(controllerKey) || (person.ElevatorUserSettings.All(x => x.ControllerId != controllerKey.AsObjectId())))
                throw new ArgumentOutOfRangeException("controllerKey", "unable to find ElevatorUserSettings by controllerKey");

            // The entry is found by controller id, and Pull then removes entries equal to that
            // loaded value.
            ElevatorUserSettings data = person.ElevatorUserSettings.SingleOrDefault(x => x.ControllerId == controllerKey.AsObjectId());

            await KeepObjects.OfType<Person>().UpdateOneAsync
            (
                Builders<Person>.Filter.And(
                    Builders<Person>.Filter.Eq(p => p.Id, person.Id)
                    ),
                Builders<Person>.Update.Pull(p => p.ElevatorUserSettings, data)
            );

            return data;
        }
    }
}

/// <summary>
/// This is the result shape for the PIN pipeline. After the unwind, CardAssignments holds one card,
/// not a list.
/// </summary>
[BsonIgnoreExtraElements]
public class JoinPersonCardAssignment
{
    [BsonId]
    [BsonRepresentation(BsonType.ObjectId)]
    public ObjectId Id { get; set; }

    [BsonElement("CardAssignments"), BsonIgnoreIfNull]
    public Lanmerel.Keep.DomainModel.CardAssignment CardAssignments { get; set; }
}
