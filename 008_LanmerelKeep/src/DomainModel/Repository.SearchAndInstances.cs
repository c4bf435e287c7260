using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using Serilog;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
#if false // other version (LastKeepEventTimestamp, DateUtilities): forwarded to Repository.EventTypesAndRecentEvents.cs GetMostRecentEventMessageAsync in Repository.Core.cs
        public async Task<IEnumerable<EventMessageSummary>> GetMostRecentEventMessageForLinkedObjects(string folderId, DateTime since, string[] keys)
        {
            var query = from e in KeepObjects.AsQueryable()
                        where
                            ((FilterDefinition<KeepObject>)
                                Builders<KeepObject>.Filter.And(Repository.Filters.Folder(folderId),
                                    Builders<KeepObject>.Filter.ElemMatch(strict => strict.ObjectLinks,
                                        Builders<ObjectLink>.Filter.And(
                                            Builders<ObjectLink>.Filter.In(x => x.Key, keys),
                                            Builders<ObjectLink>.Filter.Gt(x => x.LastKeepEventTimestamp,
                                                DateUtilities.DateToMongoDate(since))))
                                )).Inject()
                        select e;
            return await query.Select(x => new { Events = x.ObjectLinks.Where(y => y.LastKeepEventTimestamp > since).Select(z => new { Location = z, Event = EventMessages.AsQueryable().Where(w => w.KeepObjectId == x.Id && w.Timestamp == z.LastKeepEventTimestamp).FirstOrDefault()}), x.Id }).SelectMany(x =>
                from result in x.Events
                where result.Event != null
                select new EventMessageSummary()
                {
                    KeepObjectId = x.Id,
                    LatestEventMessage = result.Event,
                    Location = result.Location
                }).ToListAsync();
        }
#endif

#if false // other version (EventType, Location): forwarded to Repository.EventTypesAndRecentEvents.cs MobileEndPointsForEventMessageAsync in Repository.Core.cs
        public async Task<IEnumerable<MobilePlatformAppEndpoint>> GetMobilePlatformAppEndpointsSubscribedForEventAsync(EventMessage eventMessage)
        {
            var objectsSubscribedForEvent = (await KeepObjects.Find(Filters.NotDeleted & 
                                                                     Builders<KeepObject>.Filter.And(
                                                                         Builders<KeepObject>.Filter.Eq("_t", nameof(MobilePlatformAppEndpoint))
                                                                     )).ToListAsync()).Select(x => x.AsType<MobilePlatformAppEndpoint>()).Where(x =>
                {
                    return  x.SubscribedForEvents.Any(y => eventMessage.EventType.ToLower().Contains(y)) &&
                    (x.LocationIds != null && x.LocationIds.Contains(eventMessage.Location._id.ToString()));
                });


            return objectsSubscribedForEvent;
        }
#endif

#if false // other version: Repository.EventFeedAndFolders.cs holds the GetMostRecentEventId in the build
        public static async Task<ObjectId > GetMostRecentEventId( System.Threading.CancellationToken token )
        {
            try
            {
                const string MAX_AGGREGATION = @"[ { $match : { IsDeleted : false , IsCommitted : true, IsValid : true }},
                                                   { $sort : { _id : -1 } },
                                                    { $group : { _id : null , maxId : { $max : ""$_id"" } } }]";

                var pipeline = BsonSerializer.Deserialize<BsonDocument[]>(MAX_AGGREGATION);
                var startingAggregation = await Repository.Database.GetCollection<EventMessage>("Events").AggregateAsync<BsonDocument>(pipeline, cancellationToken: token);
                var result = await startingAggregation.FirstOrDefaultAsync(token);
                return result == null ? ObjectId.Empty : result["maxId"].AsObjectId;


            }
            catch (System.OperationCanceledException )
            {
                return ObjectId.Empty;
            }

        }
#endif


#if false // other version (IsCommitted, Timestamp): Repository.EventFeedAndFolders.cs holds the GetEventsSince in the build
        public static async Task<IEnumerable<EventMessage>> GetEventsSince(ObjectId lastSeen, System.Threading.CancellationToken token)
        {
            try
            {

                var events = Repository.Events;

                var filterDefinition = Builders<EventMessage>.Filter.And(
                Builders<EventMessage>.Filter.Eq(e => e.IsCommitted, true),
                Builders<EventMessage>.Filter.Gt(e => e.Id, lastSeen),
                Builders<EventMessage>.Filter.Eq(e => e.IsDeleted, false),
                Builders<EventMessage>.Filter.Gt(e => e.Timestamp, lastSeen.CreationTime - TimeSpan.FromSeconds(30))
                );
                var cursor = await events.Find(filterDefinition).SortByDescending(e => e.Id).ToListAsync();

                return cursor;

            }
            catch (System.OperationCanceledException )
            {
                return Enumerable.Empty<EventMessage>();

            }

        }
#endif


        /// <summary>
        /// Search for keep objects
        /// </summary>
        /// <param name="folderId">the container folder to search in</param>
        /// <param name="query">the text query to use to find objects. It is full text search unless query starts and ends with a /</param>
        /// <param name="typeName">optional type name to filter the set of objects to find</param>
        /// <param name="page">optional page number for getting chunks of results</param>
        /// <param name="pageSize">optional. defaults to 1000. Specifies the chunk size for search results. Only meant to be used with pgae parameter</param>
        /// <param name="includeChildFolders">optional. Specifies if the search should include subfolders results.</param>
        /// <param name="forTags">optional. Specifies the tags to look for</param>
        /// <returns>An IEnumerable of KeepObjects</returns>
        public async Task<IEnumerable<KeepObject>> SearchAsync(string folderId, string query, string typeName = "KeepObject", int page = 0, int pageSize = 1000,  bool includeChildFolders = false, bool spanScope = false, string[] forTags = null)
        {
            try
            {



                // default to KeepObject which includes everything.
            var filters = new List<FilterDefinition<KeepObject>> {};

            // add the type name 
                if (typeName != "KeepObject")
            {
                filters.Add(Builders<KeepObject>.Filter.AnyEq("_t", typeName));
            }

            // add the text search
            if (!string.IsNullOrEmpty(query))
            {
                try
                {
                    filters.Add(query.StartsWith("/")
                        ? Builders<KeepObject>.Filter.Regex(x => x.CommonName, query)
                        : query.StartsWith("{") && query.EndsWith("}")
                            ? BsonDocument.Parse(query)
                            : Builders<KeepObject>.Filter.Text(query));
                }
                catch (FormatException e)
                {
                    throw new KeepException(KeepExceptionMessages.BadQueryFormat, e.Message);
                }
            }

                // add the tags search
                if (null != forTags && forTags.Length > 0)
                {
                    filters.Add(Builders<KeepObject>.Filter.All(x => x.Tags, forTags.Select(x => x.ToLower())));
                }


                var filterDefinition = filters.Any() ? Builders<KeepObject>.Filter.And(filters) : null;


                // now make the query
                var results = await (await GetInFolderAsync(
                        // specify the collection
                        Repository.Collections.KeepObjects,
                        // where to look for results at
                        folderId,
                        // based on optional arguments for how to search
                        // includeChildFolders says dive deeper past just the first level.
                        includeChildFolders,
                        false,
                        !spanScope,
                        false,
                        false,
                        // and the location/text argument.
                        filterDefinition,
                        // and the rights level to verify
                        RightsLevels.Read))
                        // and then sorted by name
                        .SortBy(x => x.CommonName)
                    // figure out how to skip to the current page
                    .Skip(page * pageSize)
                    // and cram only as many results per page as asked for
                    .Limit(pageSize)
                    // that means when you realy ask for the results, you get the results
                    .ToListAsync();

                return results;
            }
            catch (ArgumentOutOfRangeException)
            {
                return Enumerable.Empty<KeepObject>();
            }
            catch (Exception e)
            {
                Log.Error(e, "Unexpected exception in search");
                throw new KeepException(KeepExceptionMessages.UnexpectedGeneralException, message: e.Message, innerException: e);
            }
        }

        /// <summary>
        /// Perform a general aggregation on a collection
        /// </summary>
        /// <param name="folderId">the location into which to scope your aggregation</param>
        /// <param name="collectionName">name of collection to search in. Defaults to "keepobjects" - only support keepobjects and events</param>
        /// <param name="operations">The operations to execute</param>
        /// <returns>The set of results of the aggregation operation.Please ensure that the operation do retrieve a maximum of 50 results.</returns>
        /// <remarks>
        /// Please not that if the aggregation call doesnt specify the operations to eliminate duplicates
        /// or to limit the number of results, the call might timeout. you have been warned.
        /// we recommend it never return more than 50 results per call.
        /// </remarks>
        public async Task<IEnumerable<BsonDocument>> AggregateAsync(string folderId, string collectionName, BsonDocument[] operations, int queryTimeout)
        {

            if (collectionName != KeepObjectsCollectionName && collectionName != EventsCollectionName)
            {
                return Enumerable.Empty<BsonDocument>();
            }

            if (queryTimeout < 1 || queryTimeout > 600)
            {
                throw new KeepException(KeepExceptionMessages.InvalidAggregateTimeout, "Aggregation queryTimeout must be between 1 and 600 seconds");
            }

            if (queryTimeout > 30 )
            {
                if (CurrentInstance.InFolderId != null)
                {
                    throw new KeepException(KeepExceptionMessages.InvalidAggregateTimeout, "Aggregation queryTimeout can not exceed 30 seconds");
                }
            }

            try
            {
                foreach (var operation in operations)
                {
                    if (operation.Count() != 1 || ContainsForbiddenStage(operation) )
                    {
                        throw new KeepException(KeepExceptionMessages.InvalidAggregateOperation, $"Unable to process aggreation operation {operation.ToJson()}");
                    }
                }

                var collection = Database.GetCollection<BsonDocument>(collectionName);

                var bsonoperations = new BsonDocument[]{ new BsonDocument
                {
                    {
                        "$match",new BsonDocument{
                            { "ParentFolderIds",
                                new BsonDocument
                                {
                                    {"$all", new BsonArray(  new ObjectId[] { folderId.AsObjectId(),CurrentInstance.Id }) }
                                }
                            },
                            { nameof(Folder.IsDeleted), false }
                        }
                    }
                } }.Concat(operations).ToArray();

                // $keepLookup { as, localField }: the Keep objects (by _id, within the scope above or the folder
                // the route runs on, which is not in its own ParentFolderIds) whose id is in localField, one to a row in "as"
                var scope = new BsonDocument("$match", new BsonDocument("$or", new BsonArray { bsonoperations[0]["$match"],
                    new BsonDocument { { "_id", folderId.AsObjectId() }, { nameof(Folder.IsDeleted), false } } }));
                bsonoperations = bsonoperations.SelectMany(x => !x.Contains("$keepLookup") ? new[] { x } : new[] {
                    new BsonDocument("$lookup", new BsonDocument { { "from", KeepObjectsCollectionName }, { "let", new BsonDocument("ids", "$" + x["$keepLookup"]["localField"]) },
                        { "pipeline", new BsonArray { BsonDocument.Parse("{ $match: { $expr: { $in: ['$_id', { $cond: [{ $isArray: '$$ids' }, '$$ids', ['$$ids']] }] } } }"), scope } },
                        { "as", x["$keepLookup"]["as"] } }),
                    new BsonDocument("$unwind", "$" + x["$keepLookup"]["as"]) }).ToArray();

                var result = collection.Aggregate<BsonDocument>(bsonoperations, new AggregateOptions{
                    MaxTime = TimeSpan.FromSeconds(queryTimeout)
                });

                return await result.ToListAsync();
            }
            catch ( Exception e )
            {
                Log.Error(e, "Unexpected error in AggregateAsync");
                throw;
            }

        }

        private static bool ContainsForbiddenStage(BsonValue value)
        {
            if (value.IsBsonDocument)
            {
                return value.AsBsonDocument.Elements.Any(e => e.Name == "$out" || e.Name == "$lookup" || e.Name == "$graphLookup" || e.Name == "$merge" || e.Name == "$unionWith" || ContainsForbiddenStage(e.Value));
            }
            if (value.IsBsonArray)
            {
                return value.AsBsonArray.Any(ContainsForbiddenStage);
            }
            return false;
        }

        /// <summary>
        /// provides the root folder for the database.
        /// </summary>
        /// <returns>A <see cref="Folder"/> instance</returns>
        public async Task<Folder> GetRootFolderAsync()
        {
            return await GetRootFolder();
        }

        /// <summary>
        /// get a folders child folders
        /// </summary>
        /// <param name="id">the folder to pull child folders from string coded</param>
        /// <returns>array of <see cref="Folder"/></returns>
        public async Task<Folder[]> GetChildFoldersAsync(string id)
        {
            return await GetChildFoldersAsync(id.AsObjectId());
        }

        /// <summary>
        /// get a folders child folders
        /// </summary>
        /// <param name="id">the folder to pull child folders from</param>
        /// <returns>array of <see cref="Folder"/></returns>
        public async Task<Folder[]> GetChildFoldersAsync(ObjectId id)
        {
            var x = this as IRepository;
            return (await x.GetInFolderAsync<Folder>(Repository.Collections.KeepObjects,
                                id.ToString(), false, false, false, false, false, Builders<Folder>.Filter.Eq("_t", "Folder"),
                                RightsLevels.Read)).ToEnumerable().ToArray();
        }

#if false // other version (LanmerelUtilities AES pins of AccessControlList objects): Repository.Core.cs holds GetRandomPinAsync
        public async Task<long> GetRandomPinAsync(string folderId, long lowValue, long highValue)
        {
            var listofpins = (await this.GetInFolderAsync<KeepObject>(Repository.Collections.KeepObjects, folderId, true, false, false, false, false,
                        Builders<KeepObject>.Filter.Eq("_t", "AccessControlList"), RightsLevels.Configure, false))
                    .SortByDescending(_ => _.Id).Limit(1000).ToList();

            var guessedCode = LanmerelUtilities.AESUtilities.RandomLongBetween(lowValue, highValue);
            var pins = listofpins.ConvertAll<long>(kol => kol.CommonName.Decrypt().ToLong());

            if (pins.Contains(guessedCode))
            {
                return await this.GetRandomPinAsync(folderId, lowValue, highValue);
            }

            return guessedCode;
        }
#endif

        public async Task<long> GetObjectCountByFolderAsync(string folderId, string typeName, bool includeChildFolders)
        {
            await SingleByIdAsync<Folder>(folderId, RightsLevels.Read);
            return await (await this.GetInFolderAsync<KeepObject>(Repository.Collections.KeepObjects, folderId, includeChildFolders, false, false, false, false,
                            Builders<KeepObject>.Filter.Eq("_t", typeName), RightsLevels.Read)).CountDocumentsAsync();
        }
        public async Task<long> GetObjectCountByInstanceScopeAsync(string folderId, string typeName)
        {

            await SingleByIdAsync<Folder>(folderId, RightsLevels.Read);

            return await (await this.GetInFolderAsync<KeepObject>(Repository.Collections.KeepObjects, folderId, true, false, true, false, false,
                            Builders<KeepObject>.Filter.Eq("_t", typeName), RightsLevels.Read)).CountDocumentsAsync();
        }

        public async Task SetCurrentInstanceByIdAsync(string id)
        {
            try
            {
                Instance serviceIntance = (await this.SecureQueryFor<Instance>(x => x.Id == id.AsObjectId(), RightsLevels.Read)).SingleOrDefault();
                if (serviceIntance == null)
                {
                    throw new KeepException(KeepExceptionMessages.InstanceDoesNotExist,
                        $"Unable to find Instance by Id {id}");
                }

                CurrentInstance = serviceIntance;
            }
            catch (System.InvalidOperationException e)
            {
                throw new KeepException(KeepExceptionMessages.InstanceDoesNotExist, $"Unexpected exception when finding instance {id}: ${e.Message}", e);
            }
        }

        public async Task<Instance> GetInstanceOf(KeepObject target)
        {
            if (target.IsA(KeepObjectTypes.Instance))
            {
                return target.AsType<Instance>();
            }
            else if (target.IsA(KeepObjectTypes.Folder))
            {
                var folder = target.AsType<Folder>();

                // an instance folder scopes to itself; a plain folder's scope is the instance of the folder it is in
                if (folder.InstanceScopeId != ObjectId.Empty)
                {
                    var instance = (await this.GetByIdsAsync<KeepObject>(target.InstanceScopeId)).SingleOrDefault(x => x.IsA(KeepObjectTypes.Instance));

                    return instance.AsType<Instance>();
                }
            }
            else
            {
                var folder = (await this.GetByIdsAsync<KeepObject>(target.ParentFolderIds.First())).SingleOrDefault(x => x.IsA(KeepObjectTypes.Folder));
                return await GetInstanceOf(folder);
            }

            throw new KeepException(KeepExceptionMessages.ObjectNotFound, $"Unable to resolve Instance of {target.GetType().Name}.{target.Id}");
        }

        public async Task<InstanceSettings> GetInstanceSettings(string folderId)
        {
            var folder = await SingleByIdAsync<Folder>(folderId, RightsLevels.Read);
            var instanceScope = await SingleByIdAsync<Instance>(folder.InstanceScopeId, RightsLevels.Read);
            var settings = (await GetLinkedObjectsAsync<InstanceSettings>(null, instanceScope.Id.ToString(), KeepObjectTypes.InstanceSettings));

            if (!settings.Any())
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, "Unable to find InstanceSettings by objectlink");
            }

            if (settings.Count() > 1)
            {
                Log.Error("Multiple Instance Settings detected for instanceId {instance}", instanceScope.Id.ToString());
            }
            return settings.OrderByDescending(x => x.Id.CreationTime).First();
        }

        public async Task<Tuple<InstanceSettings, InstanceSettings>> SetInstanceSettings(string folderId, InstanceSettings settings)
        {
            var existingSettings = await GetInstanceSettings(folderId);
            settings.Id = existingSettings.Id;
            settings.InFolderId = existingSettings.InFolderId;
            settings.ParentFolderIds = existingSettings.ParentFolderIds;
            settings.ObjectLinks = existingSettings.ObjectLinks;

            return await ReplaceOneAsync(settings, true);
        }

        private async Task SetCurrentInstanceByPredicate(System.Linq.Expressions.Expression<Func<Instance, bool>> predicate)
        {
            try
            {
                Instance serviceIntance = (await this.SecureQueryFor(predicate, RightsLevels.Read)).SingleOrDefault();
                if (serviceIntance == null)
                {
                    throw new KeepException(KeepExceptionMessages.InstanceDoesNotExist,
                        $"Unable to find Instance by {predicate.Body}");
                }

                CurrentInstance = serviceIntance;
            }
            catch (System.InvalidOperationException e)
            {
                throw new KeepException(KeepExceptionMessages.InstanceDoesNotExist, $"Unexpected exception when finding instance {predicate.Body}: ${e.Message}", e);
            }
        }

        public async Task<long> GetInstanceObjectCountAsync(string folderId)
        {
            return await FolderObjectCount(folderId, KeepObjects.CollectionNamespace.CollectionName) ;
        }

        private async Task<long> FolderObjectCount(string folderId, string collectionName)
        {
            return
            (
                await (collectionName == Events.CollectionNamespace.CollectionName ? EventObjects : KeepObjects).AsQueryable() 
                    .Where(x => x.ParentFolderIds.Contains(folderId.AsObjectId()))
                    .Where(x => x.InstanceScopeId == CurrentInstance.Id)
                    .Where(x => x.IsDeleted == false)
                    .Select(x => 1)
                    .CountAsync()
            );
        }

        public async Task<long> GetFolderEventCountAsync(string folderId)
        {
            return await FolderObjectCount(folderId, Events.CollectionNamespace.CollectionName);
        }

        /// <summary>
        ///     Obliterates a folder and the items in it.
        /// </summary>
        /// <param name="folderId">the folder to remove</param>
        /// <returns>task to be waited on</returns>
        public async Task ObliterateFolderAsync(string folderId)
        {
            var folder = await SingleByIdAsync<Folder>(folderId, RightsLevels.Delete);

            // we only care about roots one level down off of the instance
            // since this will take care of recursin on into all the child folders
            if (folder.ParentFolderIds.Length == 1)
            {
                // then actually kill off the folder as well
                await KeepObjects.DeleteManyAsync(Filters.Folder(folderId));
            }
            else if (folder.ParentFolderIds.Length > 1)
            {
                throw new KeepException(KeepExceptionMessages.NotSupported,
                    "Attempted to obliterate a folder that isn't top level");
            }
        }

#if false // other version (RightsLevels): Repository.FoldersAndLicenses.cs holds the GetLicensesForInstance in the build
        public async Task<Tuple<Instance, IEnumerable<License>>> GetLicensesForInstance(string folderId)
        {
            var folder = await this.SingleByIdAsync<Folder>(folderId, RightsLevels.Read);
            var rightIdentity = new SecurityIdentity(algorithm: "Dual", groups: folder.ParentFolderIds, users: folder.Security.UserIds);
            var instanceResults = await this.ByRightsListAsync<Instance>(rightIdentity, RightsLevels.Read);

            if (instanceResults.TotalCount != 1)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, "Unable to match folder instance containing to management instance.");

            }
            var instance = instanceResults.Result.Single();

            return new Tuple<Instance, IEnumerable<License>>(instance, await this.GetLinkedObjectsAsync<License>(targetId: instance.Id.ToString(), objectLinkType:KeepObjectTypes.License));
        }
#endif

#if false // other version (Instance.InstanceType): forwarded to Repository.FoldersAndLicenses.cs GetInstanceTypeAsString in Repository.Core.cs
        public async Task<string> GetInstanceTypeAsync(string instanceId)
        {
            var instance = await this.SingleByIdAsync<Instance>(instanceId, RightsLevels.Read);

            return instance.InstanceType;
        }
#endif

        /// <summary>
        /// Check a license for a feature via a test
        /// </summary>
        /// <param name="instanceId">the instance for which to check</param>
        /// <param name="feature">the feature to check</param>
        /// <param name="test">the test to run</param>
#if false // other version (InstanceTypes, License.Feature): forwarded to Repository.FoldersAndLicenses.cs LicenseFeatureIsTrueAsync in Repository.Core.cs
        public async Task<bool> VerifyInstanceLicense(string instanceId, string feature, Func<long, bool> test)
        {
            var instanceType = await GetInstanceTypeAsync(instanceId);

            if (Instance.InstanceTypes.None.Equals(instanceType)) return true;

            var license = (await this.GetLicensesForInstance(instanceId)).Item2.SingleOrDefault(x => x.Feature.Name == feature);


            if (license == null) return false;

            return test(license.Feature.Max);


        }
#endif

        public async Task<int> GetNextInstanceCounterAsync(ObjectId instanceId)
        {
            var instance = (await GetByIdsAsync<Instance>(instanceId)).Single();
            instance.IdentityCounter += 1;
            var result = await ReplaceOneAsync(instance, true);

            return result.Item1.IdentityCounter ?? 0;
        }

        /// <summary>
        /// Change the fully qualified domain name of the instance, for Xware support / migration issues
        /// </summary>
        /// <param name="instanceId">The new management instance's id objectid encoded</param>
        /// <param name="newFqdn">new domain name for the instance</param>
        /// <returns>a tuple of old vs new; item1 is before, item 2 is result object</returns>
        public async Task<Tuple<Instance,Instance>> ChangeInstanceFqdn(ObjectId instanceId , string newFqdn )
        {

            var instance = await SingleByIdAsync<Instance>(instanceId, RightsLevels.Update );

            instance.FullyQualifiedDomainName = newFqdn;

            var (_, updatedInstance) = await UpdateAsync(instance);

            return Tuple.Create(instance, updatedInstance);

        }


    }
}
