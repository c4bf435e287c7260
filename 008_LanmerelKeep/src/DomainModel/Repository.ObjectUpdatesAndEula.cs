using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using FastMember;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Bson.Serialization;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json.Linq;

namespace Lanmerel.Keep.DomainModel
{
	/// <summary>
	/// This is the central domain model class for Keep.  It provides a 
	/// framework to match the underlying Keep object model on to Keep RESTful API methods,
	/// assuming those methods map in a very general way onto the underlying Keep objects.
	/// For more complicated or specialized operations, this standard functionality can 
	/// be circumvented by simply defining a domain model class derived from the Repository, and 
	/// mapped into the RESTful API.  Alternatively, the standard RESTful API can be extended
	/// in a derived class to create new RESTful API methods.  
	/// </summary>
	/// <remarks>
	/// This class serves a second purpose: it forms a centralized location for issuing requests to
	/// the underlying MongoDB database.  As a result, it provides a convenient logging point for
	/// diagnostic purposes.  In particular, two types of logging is accomplished: access logging, which
	/// traces who is doing what to which objects, and query logging, which provides detailed information about 
	/// requests to the underlying database.  This information can be used to diagnose performance and
	/// stability issues.
	/// </remarks>
	public partial class Repository : IRepository
	{
		/// <summary>
		/// Updates a users <see cref="LastUsedItem"/> based on the person ID and card number.
		/// </summary>
		/// <param name="encodedCardNumber"></param>
		/// <param name="personId"></param>
		/// <param name="lastUsedItem"></param>
		/// <returns></returns>
		public async Task UpdateLastUsed(long encodedCardNumber, ObjectId personId, LastUsedItem lastUsedItem)
		{
			var person = await SingleByIdAsync<Person>(personId, "Update");

			// Only an unexpired assignment of this card counts. SingleOrDefault throws if two
			// unexpired assignments share the card number, and when none match nothing is written
			// and no error is raised.
			var cardAssignmentKey = person.CardAssignments.SingleOrDefault(x => x.EncodedCardNumber == encodedCardNumber && x.ExpiresOn > DateTime.UtcNow)?.Id;
			if (cardAssignmentKey != null)
			{
				var filter = Builders<Person>.Filter.And(
					Builders<Person>.Filter.Eq(p => p.Id, person.Id),
					Builders<Person>.Filter.ElemMatch(p => p.CardAssignments, a => a.Id == cardAssignmentKey.Value)
			);

				var result = await Database.GetCollection<Person>(KeepObjectsCollectionName)
					.UpdateOneAsync(filter, Builders<Person>.Update.Set("CardAssignments.$.LastUsed", lastUsedItem));

				if (result.MatchedCount != 1)
				{
					if (result.MatchedCount == 0)
						throw new KeepException(KeepExceptionMessages.ObjectNotFound);
				}
			}
		}

		/// <summary>
		/// Updates a users <see cref="ElevatorUserSettings"/> based on the person ID and elevator controller Id.
		/// </summary>
		public async Task UpdateElevatorUserSettings(ElevatorUserSettings data, string id)
		{
			var person = await SingleByIdAsync<Person>(id, "Update");

			var filter = Builders<Person>.Filter.And(
					Builders<Person>.Filter.Eq(p => p.Id, person.Id),
					Builders<Person>.Filter.ElemMatch(p => p.ElevatorUserSettings, a => a.ControllerId == data.ControllerId)
			);

			var result = await Database.GetCollection<Person>(KeepObjectsCollectionName)
					.UpdateOneAsync(filter, Builders<Person>.Update.Set($"{nameof(person.ElevatorUserSettings)}.$", data));

			if (result.MatchedCount != 1)
			{
				if (result.MatchedCount == 0)
					throw new KeepException(KeepExceptionMessages.ObjectNotFound);
			}
		}

		/// <summary>
		/// Marks a user as having accepted the latest version of the EULA.
		/// Returns a tuple containing a flag indicating if the operation succeeded, and an error message if it didn't.
		/// </summary>
		public async Task<(bool, User, User, string)> AcknowledgeCurrentEula()
		{
			if (CurrentUser == null)
				return (false, null, null, "Unable to determine current user");

			await KeepObjects.OfType<User>().UpdateOneAsync(
				x => x.Id == CurrentUser.Id,
				Builders<User>.Update.Set(x => x.AcceptedEULA, true));

			// The document is read again after the update, so the returned user shows AcceptedEULA
			// as stored, while CurrentUser is the unchanged copy.
			var user = await KeepObjects.OfType<User>().Find(x => x.Id == CurrentUser.Id).SingleOrDefaultAsync();

			return (true, CurrentUser, user, null);
		}

		/// <summary>
		/// Replaces the object that exists in the database with the new one provided. Only certain properties can be modified.
		/// </summary>
		/// <param name="keepObject">Bearing the new name.</param>
		/// <param name="skipCollections">Set to true if you only want to set and save non-collection properties.</param>
		/// <returns>A tuple of the original and changed keep objects.</returns>
		public async Task<Tuple<T, T>> UpdateKeepObjectAsync<T>(T keepObject, bool skipCollections = true) where T:KeepObject
		{
			T existingObject;
			if (keepObject.Id == ObjectId.Empty) throw new KeepException(KeepExceptionMessages.CannotUpdateMissingObjectId);

			existingObject = await SingleByIdAsync<T>(keepObject.Id, "Update");

			// Taking a copy through a BSON round trip gives a "before" snapshot that the member
			// copying below cannot alter, because that copying writes into existingObject.
			var before = BsonSerializer.Deserialize<T>(existingObject.ToBsonDocument());

			// An object that is in a folder cannot be taken out of it. The check below also
			// rejects moving it to a different folder, so InFolderId is fixed once stored.
			if (existingObject.InFolderId != null && keepObject.InFolderId == null)
				throw new KeepException(KeepExceptionMessages.MissingFolder);

			bool changedName = existingObject.CommonName != keepObject.CommonName;

			if (keepObject.InFolderId != existingObject.InFolderId)
				throw new KeepException(KeepExceptionMessages.CannotChangeFolder);

			var access = FastMember.TypeAccessor.Create(existingObject.GetType());

			if (skipCollections)
				foreach (var member in access.GetMembers().Where(member => (member.Type.IsArray && member.IsDefined(typeof(AllowUpdateAttribute))) || !member.IsDefined(typeof(NoUpdateAttribute)) && !member.IsDefined(typeof(MongoDB.Bson.Serialization.Attributes.BsonIgnoreAttribute)) && member.Name != "Id" && !member.Type.IsArray && !(member.Type.IsGenericType && member.Type.GetGenericTypeDefinition() == typeof(ICollection<>))))
					access[existingObject, member.Name] = access[keepObject, member.Name];
			else
				existingObject = keepObject;

			// The instance scope is cleared on whichever object is about to be saved before the
			// verification hook and the replace run.
			existingObject.SetInstanceScope(null, null);

			// Consult the object itself to see if there's any specialized verification that must be performed outside object scope.
			await ((keepObject as IVerifyInstance)?.BeforeUpdate(this) ?? Task.CompletedTask);

			// ReplaceOne swaps in the whole document. With skipCollections false this is the
			// caller's object as given, so any field it leaves unset is stored unset. IsUpsert
			// false means a document deleted since the read matches nothing and is not recreated.
			var result = await KeepObjects.ReplaceOneAsync(doc => doc.Id == existingObject.Id, existingObject, new UpdateOptions { IsUpsert = false });

			// The name cascade runs only when the server reports at least one modified document.
			// An acknowledged write where nothing differed, or a write whose modified count is
			// unavailable, skips it even if changedName is true.
			if (result.IsModifiedCountAvailable && result.ModifiedCount > 0 && changedName)
				// If changes were made, we must cascade updates to other linked record.  Check if the name changed.
				await UpdateCommonNameLinks(existingObject, keepObject.CommonName);

			return new Tuple<T, T>(before, existingObject);
		}
	}
}
