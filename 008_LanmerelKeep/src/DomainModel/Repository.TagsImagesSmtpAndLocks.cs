using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Bson;
using Lanmerel.Keep.AwsClient;
using MongoDB.Driver.Core;
using Flurl;
using Serilog;
using ZXing.Common;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        #region [ Tags ]

        /// <summary>
        /// Removes a Tag from the list of Strings
        /// </summary>
        public async Task<Tuple<KeepObject, KeepObject, bool>> RemoveTagAsync(string folderId, string id, string tag)
        {
            var keepObject = await SingleByIdAsync<KeepObject>(id, "Update"); // verify update rights
            var updateBuilder = Builders<KeepObject>.Update.Pull(x => x.Tags, tag);
            var filter = Builders<KeepObject>.Filter.Eq(x => x.Id, keepObject.Id);

            var result = await KeepObjects.UpdateOneAsync(filter, updateBuilder);
            var updatedObject = await KeepObjects.Find(filter).SingleAsync();

            if (result.IsModifiedCountAvailable && result.ModifiedCount == 1)
            {
                return Tuple.Create(keepObject, updatedObject, true);
            }

            if (result.IsAcknowledged && result.MatchedCount == 1 && result.ModifiedCount == 0)
            {
                return Tuple.Create(keepObject, keepObject, false);
            }
            return Tuple.Create<KeepObject, KeepObject, bool>(null, null, false);
        }
        /// <summary>
        /// Replaces a Tag in the list of Strings with a new Tag
        /// </summary>
        public async Task<Tuple<KeepObject, KeepObject, bool>> ReplaceTagAsync(string folderId, string id, string tag, string newTag)
        {
            var keepObject = await SingleByIdAsync<KeepObject>(id, "Update"); // verify update rights
            var updateBuilder = Builders<KeepObject>.Update.Pull(x => x.Tags, tag);
            var filter = Builders<KeepObject>.Filter.Eq(x => x.Id, keepObject.Id);
            var addtoSet = Builders<KeepObject>.Update.AddToSet(x => x.Tags, newTag);
      
            await KeepObjects.UpdateOneAsync(filter, updateBuilder);
            var addToSetResult = await KeepObjects.UpdateOneAsync(filter, addtoSet);

            var updatedObject = await KeepObjects.Find(filter).SingleAsync();

            if (addToSetResult.IsModifiedCountAvailable && addToSetResult.ModifiedCount == 1)
            {
                return Tuple.Create(keepObject, updatedObject, true);
            }
            if (addToSetResult.IsAcknowledged && addToSetResult.MatchedCount == 1 && addToSetResult.ModifiedCount == 0)
            {
                return Tuple.Create(keepObject, updatedObject, false);
            }
            return Tuple.Create<KeepObject, KeepObject, bool>(null, null, false);
        }

        #endregion

        #region [ Images ]

        /// <summary>
        /// The pointer is linked to the object and saved before the bytes are stored, so a failure
        /// in SaveImageAsync leaves a pointer with no image data.
        /// </summary>
        public async Task<Tuple<ImagePointer, KeepObject>> AddImageToObjectAsync(string folderId, string id, ImagePointer imagePointer, byte[] image)
        {
            KeepObject keepObject = await SingleByIdAsync<KeepObject>(id, "Update");
            imagePointer.ObjectLinks = new List<ObjectLink> {keepObject.AsObjectLink(keepObject.GetType().Name)};
            imagePointer = await AddAsync(imagePointer, folderId);

            await SaveImageAsync(imagePointer.InFolderId.ToString(), imagePointer.Id.ToString(), image);
            return Tuple.Create(imagePointer, keepObject);
        }

        /// <summary>
        /// Reads the pointer first so that Update rights are checked and its region (_r) becomes
        /// part of the image key.
        /// </summary>
        public async Task<string> SaveImageAsync(string folderId, string id, Byte[] bytes)
        {
            var imagePointer = await SingleByIdAsync<ImagePointer>(id, "Update");
            return await SaveRawBytesAsync(id, imagePointer._r, bytes);
        }

        /// <summary>
        /// The pointer is deleted before the bytes, so a failure between the two steps leaves
        /// orphaned image bytes.
        /// </summary>
        public async Task DeleteImageAsync(string folderId, string id)
        {
            await DeleteAsync<ImagePointer>(folderId, id, true);
            await DeleteRawBytesAsync(id);
        }

        /// <summary>
        /// Get all pointers associated with parameterized object
        /// </summary>
        public async Task<IEnumerable<ImagePointer>> GetImagePointersForObjectAsync(string folderId, string id)
        {
            var keepObject = await SingleByIdAsync<KeepObject>(id, "Read");
            return await KeepObjects.OfType<ImagePointer>().Find(x => x.ObjectLinks.Any(y => y.LinkedObjectId == keepObject.Id))
                .ToListAsync();
        }

        /// <summary>
        /// The pointer lookup only checks Read rights; its value is not used to fetch the bytes.
        /// </summary>
        public async Task<byte[]> GetImageAsync(string folderId, string id)
        {
            var imagePointer = await SingleByIdAsync<ImagePointer>(id, "Read");
            return await GetRawBytesAsync(id);
        }

        #endregion

        #region [ Helpers ]

        /// <summary>
        /// Copies a renamed object's CommonName into the denormalised copies kept on other
        /// documents. The positional $ updates only the first matching array element in each
        /// document, so a second matching entry in the same array keeps the old name. The return
        /// value reflects only the last UpdateMany that ran, not the total.
        /// </summary>
        private async Task<Int64> UpdateCommonNameLinks(KeepObject item, string commonName)
        {
            BsonDocument filterBuilder =
                new BsonDocument("ObjectLinks.LinkedObjectId", item.Id);
            BsonDocument updateBuilder = new BsonDocument("$set",
                new BsonDocument("ObjectLinks.$.CommonName", commonName));
            var result = await KeepObjects.UpdateManyAsync(filterBuilder, updateBuilder);


            // Each later check replaces result, so for these types the earlier ObjectLinks update
            // count is lost.
            if (item is Schedule)
            {
                filterBuilder = new BsonDocument("AccessLevelEntries.ScheduleId", item.Id);
                updateBuilder = new BsonDocument("$set",
                    new BsonDocument("AccessLevelEntries.$.ScheduleCommonName", commonName));
                result = await KeepObjects.UpdateManyAsync(filterBuilder, updateBuilder);
            }

            if (item is DorveviaReader)
            {
                filterBuilder = new BsonDocument("AccessLevelEntries.ReaderId", item.Id);
                updateBuilder = new BsonDocument("$set",
                    new BsonDocument("AccessLevelEntries.$.ReaderCommonName", commonName));
                result = await KeepObjects.UpdateManyAsync(filterBuilder, updateBuilder);

                filterBuilder = new BsonDocument("ElevatorAccessLevelEntries.ReaderId", item.Id);
                updateBuilder = new BsonDocument("$set",
                    new BsonDocument("ElevatorAccessLevelEntries.$.ReaderCommonName", commonName));
                result = await KeepObjects.UpdateManyAsync(filterBuilder, updateBuilder);
            }

            if (item is ElevatorAccessLevel)
            {
                filterBuilder = new BsonDocument("ElevatorAccessLevelEntries.ElevatorAccessLevelId", item.Id);
                updateBuilder = new BsonDocument("$set",
                    new BsonDocument("ElevatorAccessLevelEntries.$.ElevatorAccessLevelCommonName", commonName));
                result = await KeepObjects.UpdateManyAsync(filterBuilder, updateBuilder);
            }

            // Credentials are matched through AccessRights.UserId, not a credential id field.
            if (item is Credential)
            {
                filterBuilder = new BsonDocument("AccessRights.UserId", item.Id);
                updateBuilder = new BsonDocument("$set",
                    new BsonDocument("AccessRights.$.CommonName", commonName));
                result = await KeepObjects.UpdateManyAsync(filterBuilder, updateBuilder);
            }

            // -1 signals that the server gave no modified count, for example with an
            // unacknowledged write.
            return result.IsModifiedCountAvailable ? result.ModifiedCount : -1;
        }

        /// <summary>
        /// Upsert on Id plus region, so the first save creates the Image document and later saves
        /// overwrite its bytes. Always returns the id passed in.
        /// </summary>
        public async Task<string> SaveRawBytesAsync(string id, int region, Byte[] bytes)
        {
            var result = await Images.UpdateOneAsync(
                Builders<Image>.Filter.And(Builders<Image>.Filter.Eq(x => x.Id, ExtensionMethods.AsObjectId(id)),
                    Builders<Image>.Filter.Eq(x => x._r, region)),
                Builders<Image>.Update.Set(x => x.ImageBytes, bytes), new UpdateOptions {IsUpsert = true});

            return id;
        }

        /// <summary>
        /// Returns null when no Image exists for the id. Driver errors, including more than one
        /// match, become ObjectNotFound.
        /// </summary>
        public async Task<Byte[]> GetRawBytesAsync(string id)
        {
            try
            {
                return await Images.Find(Builders<Image>.Filter.Eq(x => x.Id, ExtensionMethods.AsObjectId(id)))
                    .Project(x => x.ImageBytes)
                    .SingleOrDefaultAsync();
            }
            catch (MongoException e)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, "Unable to find Image by Id", e);
            }
        }

        public async Task DeleteRawBytesAsync(string id)
        {
            await Images.DeleteOneAsync(Builders<Image>.Filter.Eq(x => x.Id, ExtensionMethods.AsObjectId(id)));
        }

        /// <summary>
        /// Counts how often each tag appears on non-deleted objects in the same instance scope as
        /// the folder. An object with a tag listed twice counts twice. Objects without a Tags array
        /// are dropped by $unwind.
        /// </summary>
        public async Task<IEnumerable<Tuple<string, int>>> GetDistinctTagsAsync(string folderId)
        {
            ObjectId scopeId = await GetInstanceScopeIdForObjectAsync(ExtensionMethods.AsObjectId(folderId));
            var match = new BsonDocument {{"$match", new BsonDocument {{"IsDeleted", false}}}};
            var match2 = new BsonDocument {{"$match", new BsonDocument {{"InstanceScopeId", scopeId}}}};
            var unwind = new BsonDocument {{"$unwind", "$Tags"}};
            var group = new BsonDocument
            {
                {"$group", new BsonDocument {{"_id", "$Tags"}, {"count", new BsonDocument {{"$sum", 1}}}}}
            };

            var results = await KeepObjects.Aggregate<BsonDocument>(new[] {match, match2, unwind, group}).ToListAsync();

            return results.Select(
                x => Tuple.Create(x["_id"].AsString, x["count"].AsInt32)
            );
        }

        private async Task<ObjectId> GetInstanceScopeIdForObjectAsync(ObjectId objectId)
        {
            var keepObject = await SingleByIdAsync<KeepObject>(objectId, "Read");
            return keepObject.InstanceScopeId;
        }


        /// <summary>
        /// Gets Region information for the Farms,  The mapping is always the same.  Will add to a database as we get more farms. 
        /// </summary>
        public async Task<IEnumerable<Region>> GetShardRegions()
        {
            return await Task.FromResult<IEnumerable<Region>>(new List<Region>
            {
                new Region
                {
                    Code = 1,
                    CommonName = "United States of America (us-east-1)"
                },
                new Region
                {
                    Code = 2,
                    CommonName = "Canada (ca-central-1a)"
                },
                new Region
                {
                    Code = 3,
                    CommonName = "European Union (eu-west-2a)"
                }
            });
        }

        #endregion

        #region [ Smtp ]

        private static FilterDefinition<ServerSettings> FindSettingsFilter =>
            Builders<ServerSettings>.Filter.Eq(x => x.Id, "Settings");

        /// <summary>
        /// Callers inside a sub-folder (InFolderId set) are refused unless bypassPermissions is
        /// true. Returns null when no settings document exists yet.
        /// </summary>
        public async Task<SmtpSettings> GetSmtpSettings(bool bypassPermissions = false)
        {
            if (!bypassPermissions)
            {
                if (CurrentInstance.InFolderId.HasValue)
                {
                    throw new KeepException(KeepExceptionMessages.PermissionsError, "User must be logged into the root instance to retrieve server settings");
                }
            }

            var settings = await ServerSettings.Find(FindSettingsFilter).SingleOrDefaultAsync();
            return settings?.SmtpSettings;
        }


        public async Task<SmtpSettings> SetSmtpSettings(SmtpSettings settings)
        {
            // Called only for its permission check; the result is discarded.
            await GetSmtpSettings();

            var update = Builders<ServerSettings>.Update
                .Set(x => x.SmtpSettings, settings);

            // Upsert creates the single "Settings" document the first time settings are saved.
            var newData = await ServerSettings.FindOneAndUpdateAsync(FindSettingsFilter, update,
                new FindOneAndUpdateOptions<ServerSettings> { IsUpsert = true, ReturnDocument = ReturnDocument.After });

            return newData.SmtpSettings;
        }

        #endregion

        #region [ SmtpProvider ]

        /// <summary>
        /// Static and with no permission check, unlike SetSmtpSettings.
        /// </summary>
        public static async Task SetSmtpProvider(string smtpProvider)
        {
            var update = Builders<ServerSettings>.Update
                .Set(x => x.SmtpProvider, smtpProvider);
            await ServerSettings.FindOneAndUpdateAsync(FindSettingsFilter, update,
                new FindOneAndUpdateOptions<ServerSettings> {IsUpsert = true, ReturnDocument = ReturnDocument.After});
        }

        public static async Task<string> GetSmtpProvider()
        {
            var settings = await ServerSettings.Find(FindSettingsFilter).SingleOrDefaultAsync();
            return settings?.SmtpProvider;
        }
        #endregion

        #region [ Queries ]

        public async Task<IEnumerable<T>> FindToListAsync<T>(IFindFluent<T, T> findFluent)
        {
            return await findFluent.ToListAsync();
        }

        public async Task<T> FindToSingleOrDefaultAsync<T>(IFindFluent<T, T> findFluent)
        {
            return await findFluent.SingleOrDefaultAsync();
        }

        #endregion

        #region [ Locking ]

        /// <summary>
        /// Aquire an object lock- to do otherwise atmoic things; i.e. add incrementing a S/N
        /// </summary>
        public async Task<ObjectLock> AquireLockForObjectAsync(ObjectId folderId, ObjectId objectId, TimeSpan timeToLive, int retryCount = 0, TimeSpan? delay = null)
        {
            // Object locks pass an empty type name; type locks below pass ObjectId.Empty. The two
            // kinds are told apart by which field is set.
            return await AquireLockForFilterAsync(folderId, objectId, string.Empty, timeToLive, retryCount, delay);
        }

        /// <summary>
        /// Aquire an object lock- to do otherwise atmoic things; i.e. add incrementing a S/N
        /// </summary>
        public async Task<ObjectLock> AquireLockForTypeAsync(ObjectId folderId, string typeName, TimeSpan timeToLive, int retryCount = 0, TimeSpan? delay = null)
        {
            return await AquireLockForFilterAsync(folderId, ObjectId.Empty, typeName, timeToLive, retryCount, delay);
        }

        /// <summary>
        /// Release a currently held ObjectLock
        /// </summary>
        public async Task<bool> ReleaseLockAsync(ObjectLock objectLock)
        {
            try
            {
                await ObjectLocks.DeleteOneAsync(Builders<ObjectLock>.Filter.Eq(x => x.Id, objectLock.Id));
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Unexpected error in ReleaseLockAsync");
                return false;
            }
        }

        /// <summary>
        /// Builds the lock as a new document and relies on a unique index in ObjectLocks to reject
        /// a second holder, reported as a duplicate-key write error. retryCount 0 means one
        /// attempt, so there are up to retryCount + 1 inserts. Returns null when the lock is not
        /// taken, never throws.
        /// </summary>
        private async Task<ObjectLock> AquireLockForFilterAsync(ObjectId folderId, ObjectId existingObject, string typeName, TimeSpan timeToLive, int retryCount, TimeSpan? delay)
        {
            int loop = 0;
            while (loop <= retryCount)
            {
                try
                {
                    // A new ObjectLock is built on each attempt so ExpiresOn is measured from that
                    // attempt, not the first.
                    var objectLock = new ObjectLock
                    {
                        FolderId = folderId,
                        ExpiresOn = DateTime.UtcNow.Add(timeToLive),
                        ExistingObject = existingObject,
                        Type = typeName
                    };
                    await ObjectLocks.InsertOneAsync(objectLock);
                    
                    return objectLock;
                }
                catch (MongoWriteException e)
                {
                    // A duplicate key means another caller holds the lock. Wait the optional delay
                    // and try again; with no delay the retries run back to back.
                    if (e.WriteError.Category == ServerErrorCategory.DuplicateKey)
                    {
                        // expected
                        if(delay != null)
                            await Task.Delay((TimeSpan)delay);
                    }
                    else
                    {
                        Log.Error(e, "Unexpected MongoWriteException in AquireLockForFilterAsync");
                        return null;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Unexpected error in AquireLockForFilterAsync");
                    return null;
                }

                loop++;
            }
            Log.Error("Unable to aquire ObjectLock for folder: {folderId} after {retryCount}", folderId.ToString(), retryCount);
            return null;
        }
        #endregion

        #region [ Mobile App and Push ]

        /// <summary>
        /// Gets the MobilePlatformApps for a MobileApp.  
        /// Each MobileApp can have multiple ApsPlatforms, sandbox and android for example. 
        /// </summary>
        public async Task<IEnumerable<MobilePlatformApp>> GetMobilePlatformAppsForMobileApp(string folderId,
          string mobileAppId)
        {
            // get object and verify read rights exist.
            await SingleByIdAsync<MobileApp>(mobileAppId, "Read");

            return await new FindFluentProcessor<MobilePlatformApp>(KeepObjects.OfType<MobilePlatformApp>().Find(x =>
                x.InFolderId == ExtensionMethods.AsNullableObjectId(folderId) &&
                x.ObjectLinks.Any(l => l.Relation == "MobileApp" && l.LinkedObjectId == mobileAppId.AsObjectId())))

                .ToListAsync();
        }

        /// <summary>
        /// Persists the MobilePlatformApp, Tuple returns the MobileApp and the newly added ApsPlatformApp
        /// </summary>
        public async Task<Tuple<MobileApp, MobilePlatformApp>> AddMobilePlatformAppAsync(string folderId, string id,MobilePlatformApp app)
        {
            // get object and verify edit rights exist.
            var mobileApp = await SingleByIdAsync<MobileApp>(id, "Update");
            // Kept as a guard for a null result, though SingleByIdAsync is also used for the
            // rights check.
            if(mobileApp == null)
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, "Unable to locate parent MobileApplication");

            app.InFolderId = ExtensionMethods.AsNullableObjectId(folderId);
            app.ObjectLinks.Add(mobileApp.AsObjectLink("MobileApp"));
            return Tuple.Create(mobileApp, await AddAsync(app, folderId));
        }

        /// <summary>
        /// Persists a new MobilePlatformAppEndpoint tuple returns the MobilePlatformApp and newly created Endpoint
        /// </summary>
        public async Task<Tuple<MobilePlatformApp, MobilePlatformAppEndpoint>> AddMobilePlatformAppEndpointAsync(
            string inFolderId, MobilePlatformApp platformApp, Person person, MobilePlatformAppEndpoint endpoint)
        {
            if (platformApp == null)
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, "ObjectLink for the owning MobilePlatformApp cannot be found");

            endpoint.InFolderId = ExtensionMethods.AsNullableObjectId(inFolderId);
            endpoint.ObjectLinks.Add(platformApp.AsObjectLink("MobilePlatformApp"));
            // person must not be null, or this line throws.
            endpoint.ObjectLinks.Add(person.AsObjectLink("Person"));

            var endpointPointer = await AddAsync(endpoint, inFolderId);

            return Tuple.Create(platformApp, endpointPointer);
        }

        /// <summary>
        /// Gets the persisted collection of MobilePlatformAppEndpoints for Person
        /// </summary>
        public async Task<IEnumerable<MobilePlatformAppEndpoint>> GetMobilePlatformEndpointsForPerson(Person person)
        {
            // verify person right for this operation is implied by access to the Person

            return await new FindFluentProcessor<MobilePlatformAppEndpoint>(KeepObjects.OfType<MobilePlatformAppEndpoint>().Find(x =>
                x.InFolderId == person.InFolderId && x.ObjectLinks.Any(l => l.Relation == "Person" && l.LinkedObjectId == person.Id)))
                .ToListAsync();
        }

        #endregion

        #region [ Events ]

        /// <summary>
        /// Publishes the parameterized event to the message queue
        /// </summary>
#if false // other version (FolderId, AppKey, ShardingService, TracePusher): Repository.Core.cs holds the PublishEventAsync in the build
        public async Task<EventMessage> PublishEventAsync(string folderId, string appKey, Moniker moniker, DateTime occurredOn, string clientDeviceId,
            BsonDocument eventData, bool bypassPermissions, bool bypassPush, params ObjectLink[] objectLinks)
        {
            var publisher = new EventMessage()
            {
                FolderId = ExtensionMethods.Maybe(folderId, ExtensionMethods.AsObjectId),
                AppKey = appKey,
                Moniker = moniker,
                OccurredOn = occurredOn,
                ClientDeviceId = clientDeviceId,
                ObjectLinks = objectLinks,
                Data = eventData,
                ForShardId = ShardingService.GetShardForDateTime(occurredOn)
            };

            await EventsQueue.InsertOneAsync(publisher);

            // Push event
            if (!bypassPush)
            {
                var pushConfig = PushConfigurationAccessor.Instance.GetPushConfiguration(folderId);
                TracePusher.Instance.PushEvent(pushConfig, clientDeviceId, publisher);
            }

            if (bypassPermissions)
            {
                Log.Information("Published Event by bypassing permissions for appKey: {appKey}, moniker {moniker}, occurred {occurredOn}", appKey, moniker.Address, occurredOn);
            }
            else
            {
                // CurrentIdentity is only read when permissions are not bypassed, so bypassed
                // calls can run without an identity.
                Log.Information("Published Event by {username} for appKey: {appKey}, moniker {moniker}, occurred {occurredOn}", CurrentIdentity.Name, appKey, moniker.Address, occurredOn);
            }


            return publisher;
        }
#endif

        /// <summary>
        /// Iterator, so nothing runs until the caller starts enumerating. It first reads the
        /// current maximum _id so only events inserted after tailing starts are yielded; earlier
        /// queue contents are skipped. When the queue is empty the start point is ObjectId.Empty,
        /// so every later event is returned.
        /// </summary>
        public static IEnumerable<EventMessage> GetEventsFromQueue(CancellationToken token)
        {
            Log.Information("Starting to Tail the EventsQueue");
            try
            {
                var query = new BsonDocument { { "$group", new BsonDocument { { "_id", 1 }, { "max", new BsonDocument { { "$max", "$_id" } } } } } };
                var cursor = EventsQueue.Aggregate<BsonDocument>(new[] { query }).ToList();
                var lastId = cursor.Any() ? cursor.First()["max"].AsObjectId : ObjectId.Empty;

                // A tailable cursor stays open at the end of the results and returns new documents
                // as they are inserted; MongoDB only allows this on a capped collection.
                var options = new FindOptions<EventMessage> { CursorType = CursorType.Tailable };

                var tailableQuery = new BsonDocument { { "_id", new BsonDocument { { "$gt", lastId } } } };

                // The cursor can die (for example when it runs out of results or the connection
                // drops), so the loop reopens it until cancellation, resuming from the last
                // yielded _id so no event is repeated.
                while (!token.IsCancellationRequested)
                {
                    using (var cursor2 = EventsQueue.FindSync(tailableQuery, options, token))
                    {
                        foreach (var document in cursor2.ToEnumerable())
                        {
                            lastId = document.Id;
                            yield return document;
                        }
                    }
                    // Rebuilt after each pass so the reopened cursor starts strictly after the
                    // last event handed to the caller. This relies on _id values increasing in
                    // insertion order.
                    tailableQuery = new BsonDocument { { "_id", new BsonDocument { { "$gt", lastId } } } };

                    Log.Information("Dropped out of EventsQueue tailing, restarting now");
                }
            }
            finally
            {
                // Reaching here without cancellation means the loop left through an exception or
                // the caller stopped enumerating early, which is logged as fatal.
                if (!token.IsCancellationRequested)
                {
                    Log.Fatal("Tailing the EventQueue has finalized in GetEventsFromQueue without CancellationRequest");
                }
                Log.Information("Tailing the Event Queue has finalized");
            }
        }
    }
    #endregion
}
