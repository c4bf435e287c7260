using System.Security.Cryptography;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using MongoDB.Driver.GeoJsonObjectModel;
using System;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MongoDB.Driver.Linq;

namespace Lanmerel.Keep.DomainModel
{
	public partial class Repository : IRepository
	{
		/// <summary>
		/// Deletes all Origo related stuff in Mongo for the given instance
		/// </summary>
		/// <param name="instanceId">Instance id that was/will be used to call
		/// origo commands</param>
		/// <returns>True if Origo data for the instance was removed</returns>
		public async Task<bool> RemoveOrigoCollectionsAndConfiguration(ObjectId instanceId)
		{
			var configuration = await GetOrigoConfigurationAsync(instanceId);

			if (configuration == null)
				return false;

			// The configuration is removed before the tokens and mappings; if a later delete
			// fails, the configuration is already gone and a retry returns false.
			await RemoveConfigurationAsync(configuration);

			await OrigoAccessTokens.DeleteManyAsync(x => x.InstanceScopeId == instanceId);
			await OrigoMappings.DeleteManyAsync(x => x.InstanceScopeId == instanceId);

			return true;
		}

		public async Task<string> OrigoAccessTokenForInstanceScope(ObjectId instanceScopeId)
		{
			// lookup the instance to make sure the right KeepKeyId is being used
			await SingleByIdAsync<Instance>(instanceScopeId, ORIGOADMINACTION);

			// Can't use the find by method since it filters on application objects
			Lanmerel.Keep.Origo.OrigoAccessToken accessToken = await OrigoAccessTokens
				.Find(x => x.InstanceScopeId == instanceScopeId)
				.SingleOrDefaultAsync();

			// Null when the scope has no token; SingleOrDefaultAsync throws if more than one token
			// exists for the scope.
			return accessToken?.AccessToken;
		}

		/// <summary>
		/// Instead of using the standard replace function in the repository, use this for address updates.
		/// The nuance here is that we only overwrite the address in question, instead of all existing addresses
		/// in the person object. This avoids accidental overwrites of unique IDs in the rest of the addresses when
		/// a device for instance, is deleted in the list.
		/// </summary>
		public async Task UpdatePersonAddressAsync(string id, string addressKey, Address data)
		{
			var person = await SingleByIdAsync<Person>(id, "Update");

			// setup the filter that matches our person _id, and the address array element id
			var filter = Builders<Person>.Filter.And(
				Builders<Person>.Filter.Eq(p => p.Id, person.Id),
				Builders<Person>.Filter.ElemMatch(p => p.Addresses, a => a.Id == addressKey.AsObjectId())
			);

			// update that array result above by replacing it with the array element that we pass in as the data param
			UpdateResult updateResult = await Database.GetCollection<Person>(KeepObjectsCollectionName).UpdateOneAsync(filter, Builders<Person>.Update.Set("Addresses.$", data));

			// A match count above one leaves this method without error; only zero matches, meaning
			// the person or the address key was not found, throws.
			if (updateResult.MatchedCount != 1)
			{
				if (updateResult.MatchedCount == 0)
				{
					throw new KeepException(KeepExceptionMessages.ObjectNotFound);
				}
			}
		}

		public async Task<ObjectId> AssignCardAsync(string id, CardAssignment data)
		{
			Person p = await SingleByIdAsync<Person>(id, "Update");
			ObjectId scope = p.InstanceScopeId;

			// The card check runs before the PIN check, so a request with both a used card number
			// and a used PIN reports the card conflict.
			var unavailableCards = (await VerifyCardnumberAvailable(scope, new[] {data}));
			if (unavailableCards.Any())
				throw new KeepException(
					KeepExceptionMessages.CardIsAlreadyAssigned,
					"Card is already assigned");

			if (!string.IsNullOrEmpty(data.PinCode))
			{
				// Only unexpired assignments on other people in the same scope count, so this
				// person may reuse their own PIN and an expired PIN is free again.
				bool pinUsed = await QueryFor<Person>().AnyAsync(x => x.InstanceScopeId == scope && x.Id != id.AsObjectId() &&
				x.CardAssignments.Any(a => a.PinCode == data.PinCode && a.ExpiresOn > DateTime.UtcNow));

				if (pinUsed)
					throw new KeepException(KeepExceptionMessages.DuplicatePinCode, "PIN Code already in use");
			}

			// Id and record number are set on the passed-in object, so the caller's instance is
			// changed and the returned id matches the stored element.
			data.Id = ObjectId.GenerateNewId();
			data.RecordId = await GetNextInstanceCounterAsync(scope);
			await KeepObjects.OfType<Person>().UpdateOneAsync(
				Builders<Person>.Filter.Eq(x => x.Id, p.Id),
				Builders<Person>.Update.AddToSet(x => x.CardAssignments, data));

			return data.Id;
		}
	}
}
