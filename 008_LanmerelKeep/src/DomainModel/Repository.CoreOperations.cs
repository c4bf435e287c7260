using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Lanmerel.Keep.DomainModel
{
	public partial class Repository : IRepository
	{
		public async Task<Tuple<KeepObject, Note>> RemoveNoteAsync(string key, string id)
		{
			var instance = await SingleByIdAsync<KeepObject>(id, AuthorizationLevels.Update);

			var lookup = key.AsObjectId();
			// Null when no note has this key; the pull then changes nothing and the null note is
			// still returned.
			var note = instance.Notes.SingleOrDefault(p => p.Key == lookup);

			await KeepObjects.UpdateOneAsync(
				Builders<KeepObject>.Filter.Eq(p => p.Id, instance.Id),
				Builders<KeepObject>.Update.PullFilter(p => p.Notes, n => n.Key == lookup));

			// Mirrors the pull in memory so the returned object matches the store without a second
			// read.
			instance.Notes = instance.Notes.Where(p => p.Key != lookup).ToArray();

			return Tuple.Create(instance, note);
		}

		public async Task<Tuple<KeepObject, KeepObject>> SetMetadataAsync(string application, string id, BsonDocument metadata)
		{
			var instance = await SingleByIdAsync<KeepObject>(id, AuthorizationLevels.Update);

			var pullUpdate = Builders<KeepObject>.Update
				.PullFilter(x => x.Metadata, m => m.Application == application);

			// AddToSet after the pull leaves at most one entry per application; without the pull,
			// changed values would be added beside the old entry.
			var update = Builders<KeepObject>.Update
				.AddToSet(p => p.Metadata, new Metadata {Application = application, Values = metadata});

			// The pull and the add are two separate writes, so a concurrent read can see the
			// object with no metadata for this application in between.
			await KeepObjects.UpdateOneAsync(p => p.Id == id.AsObjectId(), pullUpdate);

			var result = await KeepObjects.UpdateOneAsync(p => p.Id == id.AsObjectId(), update);
			// The earlier pull can empty the array, so ModifiedCount here reflects only the add;
			// zero means no document matched the id.
			if (result.ModifiedCount == 0)
			{
				throw new KeepException(KeepExceptionMessages.ObjectNotFound, "No objects modified with new meta data");
			}

			var updatedKo = await OpenGetByIdAsync<KeepObject>(id.AsObjectId());

			// The first item is the state read before both updates, the second the state read
			// after them.
			return Tuple.Create(instance, updatedKo);
		}



		#region AutoLocking Methods ==================================================================
		/// <summary>
		/// Return all related images for the given KeepObject
		/// </summary>
#if false // other version, nothing calls it
		public async Task<IEnumerable<ImagePointer>> ImagesAsync(String id)
		{
			var item = await SingleByIdAsync<KeepObject>(id, AuthorizationLevels.Read);

			return await SecureQueryFor<ImagePointer>(x => x.ObjectLinks.Any(l => l.LinkedObjectId == item.Id), AuthorizationLevels.Read);
		}
#endif

		/// <summary>
		/// Deletes the object lock, returns true if more than 0 object locks were deleted
		/// </summary>
#if false // other version: Repository.TagsImagesSmtpAndLocks.cs holds the ReleaseLockAsync in the build
		public async Task<bool> ReleaseLockAsync(ObjectLock objectLock)
		{
			var result = await ObjectLocks.DeleteOneAsync(x => x.Id == objectLock.Id);
			return result.DeletedCount > 0;
		}
#endif

#if false // other version (AuthorizationLevels, MobilePlatformApp.In/MobileAppId), nothing calls it
		public async Task<IEnumerable<MobilePlatformApp>> GetMobilePlatformAppsAsync(string folderId, string mobileAppId)
		{
			var inInstance = await SecureGetByIdAsync<Folder>(folderId, AuthorizationLevels.Read);
			var mobileApp = await SecureGetByIdAsync<MobileApp>(mobileAppId, AuthorizationLevels.Read);

			return await SecureQueryFor<MobilePlatformApp>(x => x.In == inInstance && x.MobileAppId == mobileApp.Id, AuthorizationLevels.Read);
		}
#endif
		#endregion
	}
}
