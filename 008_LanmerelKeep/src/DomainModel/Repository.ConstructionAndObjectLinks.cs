using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Origo;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Serilog;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        internal static DatabaseState DatabaseState { get; private set; } =
            DatabaseState.Unverified;

        /// <summary>
        /// An exception thrown here makes every later use of Repository fail with
        /// TypeInitializationException for the life of the app domain. Each stage wraps driver
        /// errors in KeepException so the cause is kept.
        /// </summary>
        static Repository()
        {
            try
            {
                Client = new MongoDB.Driver.MongoClient(LocalConfig.ConnectionString);
            }
            catch (MongoException ex)
            {
                throw new KeepException(KeepExceptionMessages.MongoInitializationFailure,
                                   "Unable to connect to Mongo Server", ex);
            }

            try
            {
                Database = Client.GetDatabase(LocalConfig.DatabaseName);
            }
            catch (MongoException ex)
            {
                throw new KeepException(KeepExceptionMessages.MongoInitializationFailure,
                                           "Unable to get database", ex);
            }

            try
            {

                KeepObjects = Database.GetCollection<KeepObject>(KeepObjectsCollectionName);

                Images = Database.GetCollection<Image>(ImagesCollectionName);

                ObjectLocks = Database.GetCollection<ObjectLock>(ObjectLocksColllectionName);

                ServerSettings = Database.GetCollection<ServerSettings>(ServerSettingsCollectionName);
                Configurations = Database.GetCollection<Configuration>(ConfigurationsCollectionName);

                OrigoMappings = Database.GetCollection<OrigoMapping>(OrigoMappingCollectionName);
                OrigoCallbackRegistrationMappings = Database.GetCollection<OrigoCallbackRegistrationMapping>(OrigoCallbackRegistrationMappingCollectionName);

                UsersKeys = Database.GetCollection<UserKey>(UserKeysCollectionName);
                
                // Events and EventObjects read the same collection as different document types,
                // and both may read from a secondary, so they can lag behind recent writes.
                Events = Database.GetCollection<EventMessage>(EventsCollectionName)
                           .WithReadPreference(ReadPreference.SecondaryPreferred);

                EventObjects = Database.GetCollection<KeepObject>(EventsCollectionName)
                           .WithReadPreference(ReadPreference.SecondaryPreferred);
                
                EventsQueue = Database.GetCollection<EventMessage>(EventsQueueCollectionName);

                OrigoAccessTokens = Database.GetCollection<OrigoAccessToken>(OrigoAccessTokensCollectionName);

            }
            catch (MongoException ex)
            {
                Log.Fatal(ex, "Unable to proceed without a domain repository connection");
                throw new KeepException(KeepExceptionMessages.MongoInitializationFailure,
                                        "Unable to set reference to KeepObjects Collection", ex);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Really don't understand why this woudl be happening!");
                throw new KeepException(KeepExceptionMessages.MongoInitializationFailure,
                    "Unable to Verify the Database State", ex);
            }
        }

        public static Type[] KeepTypes = typeof(KeepObject).Assembly.GetTypes()
                                            .Where(x => typeof(KeepObject).IsAssignableFrom(x))
                                            .ToArray();

        /// <summary>
        /// Sets up a repository instance for the root instance
        /// </summary>
        internal static Repository GetRootRepository()
        {
            // The root Instance is the one with no parent folder. Single throws if none or more
            // than one exists.
            var instance = KeepObjects.OfType<Instance>().Find(x => x.InFolderId == default(ObjectId?)).Single();
            // Picks the User with the lowest Id in the root instance folder, which is normally the
            // first one created, since ObjectIds start with a timestamp. First throws if the
            // folder holds no user.
            return new Repository(KeepObjects.OfType<User>().Find(Builders<User>.Filter.And(
                Builders<User>.Filter.AnyEq("_t", "User"),
                Builders<User>.Filter.Eq(x => x.InFolderId, instance.Id)))
                .SortBy(x => x.Id)
                .First()) {CurrentInstance = instance};
        }

        private Repository(User user)
        {
            if (user == null) throw new ArgumentNullException(nameof(user));
            CurrentUser = user;
        }

        /// <summary>
        /// ObjectId.Empty is always included alongside the user's own id, and a null MemberOf
        /// counts as no groups. Union drops duplicates.
        /// </summary>
        public IEnumerable<ObjectId> CurrentUserGroupIds =>
            new[] { ObjectId.Empty, CurrentUser.Id }.Union(CurrentUser.MemberOf ?? Enumerable.Empty<ObjectId>());

        /// <summary>
        /// You only get a repository object with a user.
        /// </summary>
        public string SayHello()
        {
            return "hello, world";
        }

        public User CurrentUser { get; }
        public Instance CurrentInstance { get; private set; }
        public Func<object, object> MapTo { get; set; }

        #region Convenience Methods

#if false // other version (IUserRequestingOperation, Instance.EulaVersion): Repository.Users.cs holds AcceptEulaAsync
        public async Task<(bool hasAcceptedCurrentEula, User theUser, User theRequestingUser, string forcePostEulaMessage)> AcceptEulaAsync()
        {
            var result = await this.SingleByIdAsync<User>(((IUserRequestingOperation)this.CurrentUser).KeepUserId);

            var hasAcceptedCurrentEula = false;
            // Any EulaVersion other than 1 or 2 reports the EULA as not accepted.
            if (this.CurrentInstance.EulaVersion == 1)
            {
                hasAcceptedCurrentEula = result.HasAcceptedCurrentEulaVersion1;
            }
            else if (this.CurrentInstance.EulaVersion == 2)
            {
                hasAcceptedCurrentEula = result.HasAcceptedCurrentEulaVersion2;
            }

            return (hasAcceptedCurrentEula, result, this.CurrentUser, this.CurrentInstance.ForcePostEulaMessage);
        }
#endif

        public async Task<T> AddAsync<T>(T keepObject, string parentFolderId) where T : KeepObject
        {
            return await AddAsync(keepObject, parentFolderId.AsObjectId());
        }

        public async Task<int> AddManyAsync<T>(T[] keepObjects, string folderId) where T : KeepObject
        {
            return await AddManyAsync(keepObjects, folderId.AsObjectId());
        }

        public async Task<Tuple<T, T>> ReplaceOneAsync<T>(T keepObject, bool skipCollections) where T : KeepObject
        {
            // The stored copy is read before the replacement so the caller gets both the before
            // and after states.
            var existingKeepObject = await this.GetByIdAsync<T>(new[] {keepObject.Id}, skipCollections);

            var ReplaceOneResult = await KeepObjects.ReplaceOneAsync(x => x.Id == keepObject.Id, keepObject);

            // MongoDB reports zero modified documents when the replacement matches the stored
            // document exactly, so the matched count tells a missing object from an unchanged one.
            if (ReplaceOneResult.MatchedCount != 1)
            {
                throw new KeepException(KeepExceptionMessages.UnexpectedModifiedCount,
                    $"Replace A Single Object matched {ReplaceOneResult.MatchedCount} objects");
            };

            return new Tuple<T, T>(existingKeepObject, this.GetByIdAsync<T>(new[] {keepObject.Id}, true).Result);
        }

        public static IMongoQueryable<T> QueryFor<T>() where T : KeepObject
        {
            return QueryFor<T>(KeepObjectsCollectionName);
        }

        public static IFindFluent<T,T> KeepObjectFindAsync<T>(FilterDefinition<T> filter, FindOptions options = null) where T : KeepObject
        {
            return KeepObjects.OfType<T>().Find(filter, options);
        }

        #endregion

        #region Private and Internal Methods

        private static IMongoQueryable<T> QueryFor<T>(string collectionName) where T : KeepObject
        {
            return MongoDB.Driver.Linq.MongoQueryable.OfType<T>(
                    Database.GetCollection<T>(collectionName)
                        .AsQueryable());
        }

        private async Task<T> AddAsync<T>(T keepObject, ObjectId parentFolderId) where T : KeepObject
        {
            // Monikers are compared on Namespace and Nickname joined with no separator, so "ab" +
            // "c" and "a" + "bc" count as duplicates. A null or empty Monikers array skips the
            // check.
            if (keepObject.Monikers?.Length >0 &&  keepObject.Monikers
                .GroupBy(m => m.Namespace + m.Nickname)
                .Any(g => g.Count() > 1))
            {
                throw new KeepException(KeepExceptionMessages.CannotInsertDuplicateMoniker, "Duplicate Monikers found");
            }

            // The Create right is checked on the target parent folder for this object's type and
            // tags. Anything but true is refused.
            var hasPermission = await VerifyOperationRight(parentFolderId.ToString(), false, "KeepApi",
                                                keepObject.GetOpRightSystemName(),
                                                "Create", tags: keepObject.Tags);

            if (hasPermission != true)
            {
                throw new KeepException(KeepExceptionMessages.PermissionsError, $"Missing Create Permission for {keepObject.GetOpRightSystemName()}");
            }
            var parentFolder = await OpenGetByIdAsync<Folder>(parentFolderId);

            // only do this when the incoming object's rev is zero
            if (keepObject._r == 0)
            {
                keepObject._r = parentFolder._r;
            }

            // A fresh Id always replaces any Id the caller supplied.
            keepObject.Id = ObjectId.GenerateNewId();
            keepObject.InFolderId = parentFolder.Id;
            // Ancestors are listed nearest first. If parent P has ParentFolderIds [G, R], the new
            // object gets [P, G, R].
            keepObject.ParentFolderIds = (new[] { parentFolder.Id }).Concat(parentFolder.ParentFolderIds).ToArray();

            // SingleOrDefault throws if the parent folder has more than one link of either
            // relation.
            keepObject.SetInstanceScope(parentFolder.ObjectLinks.SingleOrDefault(
                                                                x => x.Relation == "InstanceScope"),
                                        parentFolder.ObjectLinks.SingleOrDefault(
                                                                x =>x.Relation == "InInstance"));

            // The hook runs after Id, folder and scope are set, so it sees the object's final
            // placement before it is inserted.
            if (keepObject is IVerifyInstance verify)
                await verify.BeforeAdd(this);

            // This check runs before InsertOneAsync, so an object with an empty InstanceScopeId
            // (an instance under a folder without scope links) is never stored.
            if (keepObject.InstanceScopeId == ObjectId.Empty)
            {
                throw new KeepException(KeepExceptionMessages.UnexpectedGeneralException, "Object added is missing InstanceScopeId");
            }

            await KeepObjects.InsertOneAsync(keepObject);

            return keepObject;
        }

        public async Task<T> RescopeAsync<T>(T keepObject, string folderId) where T : KeepObject
        {
            var parentFolder = await OpenGetByIdAsync<Folder>(folderId.AsObjectId());

            // If the folder carries no InstanceScope link, the folder itself becomes the scope.
            var instanceLink = parentFolder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope") ??
                               parentFolder.AsObjectLink("InstanceScope");

            // Every existing InstanceScope link is dropped, so the object ends with exactly one.
            var filteredHackedLinks = (keepObject.ObjectLinks.Where(x => x.Relation != "InstanceScope"))
                .Concat(new[] {instanceLink}).ToArray();

            keepObject.ObjectLinks = filteredHackedLinks;

            // Only ObjectLinks and InstanceScopeId are written. Other changes on keepObject are
            // not stored.
            await KeepObjects.UpdateOneAsync(Builders<KeepObject>.Filter.Eq(x => x.Id, keepObject.Id),
                Builders<KeepObject>.Update
                .Set(x => x.ObjectLinks, filteredHackedLinks)
                .Set(x => x.InstanceScopeId, instanceLink.LinkedObjectId));

            return keepObject;
        }

        private async Task<int> AddManyAsync<T>(T[] keepObjects, ObjectId parentFolderId) where T : KeepObject
        {
            // The right is checked only for the first element's type. An empty array throws here.
            var hasPermission = await VerifyOperationRight(parentFolderId.ToString(), false, "KeepApi",
                               keepObjects[0].GetOpRightSystemName(), "Create");

            if (hasPermission != true)
            {
                throw new KeepException(KeepExceptionMessages.PermissionsError, $"Missing Create Permission for {keepObjects[0].GetOpRightSystemName()}");
            }

            var parentFolder = await OpenGetByIdAsync<Folder>(parentFolderId);

            // only update the _r field if is not specified by the caller
            foreach (var keepObject in keepObjects.Where(keepObject => keepObject._r == 0))
            {
                keepObject._r = parentFolder._r;
            }

            foreach (var keepObject in keepObjects)
            {
                keepObject.Id = ObjectId.GenerateNewId();
                keepObject.InFolderId = parentFolder.Id;
                keepObject.ParentFolderIds = (new[] { parentFolder.Id }).Concat(parentFolder.ParentFolderIds)
                    .ToArray();
                keepObject.SetInstanceScope(parentFolder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope"),
                                            parentFolder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance"));
            }

            await KeepObjects.InsertManyAsync(keepObjects);

            // This is the length of the input array, not a count reported by the server.
            return keepObjects.Length;
        }

        public async Task<Tuple<T, IEnumerable<T1>>> RemoveLinkedObjectAsync<T,T1>(string folderId, string id, string relation,
                                                                                string linkedObjectId, bool bypassPermissions = false) where T :KeepObject, new() where T1 :KeepObject, new()
        {

            var obj = await GetByIdAsync<T,T1>(folderId, id, null, null, bypassPermissions, bypassPermissions) ?? throw this.CreateVisibilityException<T>();
            // Single throws unless exactly one link on obj has this relation and target. The
            // linked object is then loaded through that link's id.
            var link = await GetByIdAsync<T1>(folderId, linkedObjectId, null, linkId: obj.ObjectLinks.Single(x => (x.Relation == relation) &&
                                                      (x.LinkedObjectId.ToString() == linkedObjectId)).LinkedObjectId, bypassPermission: bypassPermissions) ?? throw CreateVisibilityException<T1>();

            var links = obj.ObjectLinks.Where(x => !((x.Relation == relation) &&
                                                      (x.LinkedObjectId.ToString() == linkedObjectId)));

            obj.ObjectLinks = links.ToArray();

            await KeepObjects.UpdateOneAsync(x => x.Id == obj.Id, Builders<KeepObject>.Update.Set(x => x.ObjectLinks, obj.ObjectLinks));

            // The returned linked objects cover every remaining relation and include only those
            // the user can read.
            var res = await GetLinkedObjectsAsync<T1>(obj.ObjectLinks, null);

            return new Tuple<T, IEnumerable<T1>>(obj, res);

        }

        public async Task<long> RemoveAllLinkedObjectAsync(ObjectId linkedObjectId)
        {
            var builder = Builders<KeepObject>.Filter;

            // Objects whose Comment is Legacy keep their links to the removed object.
            var filter = builder.ElemMatch(x => x.ObjectLinks, x => x.LinkedObjectId == linkedObjectId) &
                                  builder.Not(builder.AnyEq("Comment", "Legacy"));

            var objs = await KeepObjects.Find(filter).ToListAsync() ?? throw CreateVisibilityException<KeepObject>();

            if (objs.Count != 0)
            {
                var links = objs.Select(x => x.ObjectLinks.Where(y => y.LinkedObjectId != linkedObjectId).ToArray());

                for (int i = 0; i < objs.Count; i++)
                {
                    objs[i].ObjectLinks = links.ElementAt(i);
                }

                var bulk = new List<WriteModel<KeepObject>>();

                for (int i = 0; i < objs.Count; i++)
                {
                    var update = Builders<KeepObject>.Update.Set(x => x.ObjectLinks, objs[i].ObjectLinks);
                    var replace = Builders<KeepObject>.Filter.Eq(y => y.Id, objs[i].Id);
                    var m = new UpdateOneModel<KeepObject>(replace, update);
                    bulk.Add(m);
                }

                // This runs only when at least one object matched, because the driver rejects an
                // empty list of bulk requests.
                var bulkRes = await KeepObjects.BulkWriteAsync(bulk);
            }
            // Returns the number of matched objects, which can differ from the number the bulk
            // write actually modified.
            return objs.Count;
        }

        public async Task<Tuple<T, T1, T>> AddLinkedObjectAsync<T, T1>(string folderId, string id, string relation, string linkedObjectId,
                                                                        bool isOneToOneRelation = false, BsonDocument metaData = null,
                                                                        bool bypassPermissions = false)
            where T : KeepObject, new()
            where T1 : KeepObject, new()
        {
            if (isOneToOneRelation)
            {
                // The relation counts as taken when the object being linked already carries a link
                // of this relation. The check and the update below are separate steps.
                var result = await GetLinkedObjectsAsync<T>(folderId, linkedObjectId, relation);
                if (result.Any())
                    throw new KeepException(KeepExceptionMessages.VerificationError, "Specified relationship can only have one link");
            }

            var obj = await GetByIdAsync<T>(folderId, id, null, null, bypassPermissions, bypassPermissions) ?? throw this.CreateVisibilityException<T>();

            var objlink = await GetByIdAsync<T1>(folderId, linkedObjectId, null, null, bypassPermissions, bypassPermissions) ?? throw this.CreateVisibilityException<T1>();

            obj.ObjectLinks = obj.ObjectLinks.Concat(new[] { new ObjectLink { CommonName = objlink.CommonName, LinkedObjectId = objlink.Id, Relation = relation, Metadata = metaData } }).ToArray();

            await KeepObjects.UpdateOneAsync(x => x.Id == obj.Id, Builders<KeepObject>.Update.Set(x => x.ObjectLinks, obj.ObjectLinks));

            // The object (with its new link) fills both the first and third slots.
            return new Tuple<T, T1, T>(obj, objlink, obj);
        }

        private async Task<Tuple<T, T1>> UpdateMetadataForLinkedObjectAsync <T,T1>(string folderId, string id, string relation, string linkedObjectId, object metaData) where T : KeepObject, new() where T1 : KeepObject, new()
        {
            var obj = await GetByIdAsync<T>(folderId, id) ?? throw this.CreateVisibilityException<T>();

            var objlink = await GetByIdAsync<T1>(folderId, linkedObjectId) ?? throw this.CreateVisibilityException<T1>();

            // The metadata is set on the existing links with this relation and target.
            foreach (var link in obj.ObjectLinks.Where(x => x.Relation == relation && x.LinkedObjectId == objlink.Id))
                link.Metadata = metaData.ToBsonDocument(metaData.GetType());

            await KeepObjects.UpdateOneAsync(x => x.Id == obj.Id, Builders<KeepObject>.Update.Set(x => x.ObjectLinks, obj.ObjectLinks));

            return new Tuple<T, T1>(obj, objlink);
        }



        private async Task<T> SetDeletedFlagAsync<T>(string folderId, string id, bool state) where T : KeepObject
        {
            // Changing the deleted flag requires only the Read right on the object.
            var (visible, widget) = await VerifyObjectVisiblity<T>(id, "Read");
            if (!visible)
                throw CreateVisibilityException<T>();

            var res = await KeepObjects.UpdateOneAsync(x => x.Id == widget.Id,
                                    Builders<KeepObject>.Update.Set(x => x.IsDeleted, state),
                                    new UpdateOptions { IsUpsert = false });
            // Zero modified means the flag already held this state, and null is returned.
            switch (res.ModifiedCount)
            {
                case 1:
                    widget.IsDeleted = state;
                    return widget;
                case 0:
                    return null;
                default:
                    throw new KeepException(KeepExceptionMessages.UnexpectedModifiedCount,
                                        $"Updating a single object result in {res.ModifiedCount} changes");
            }
        }

        #endregion

        #region Linked Object Methods

        public async Task<IEnumerable<T>> GetLinkedObjectsAsync<T>(string folderId, string id, string relation) where T:KeepObject
        {
            // The source object must be readable. The linked objects are filtered by Read again
            // below.
            var obj = await SingleByIdAsync<KeepObject>(id, "Read");

            return await GetLinkedObjectsAsync<T>(obj.ObjectLinks, relation);

        }

        public async Task<IEnumerable<T>> GetReferencingObjectsAsync<T>(string folderId, string id, string relation) where T : KeepObject
        {
            var linkedId = id.AsObjectId();

            // This runs the reverse of GetLinkedObjectsAsync and finds objects that hold a link
            // pointing at id.
            return await SecureQueryFor<T>(x => x.ObjectLinks.Any(l => l.Relation == relation && l.LinkedObjectId == linkedId), "Read");
        }

        public async Task<IEnumerable<T>> GetLinkedObjectsAsync<T>(IEnumerable<ObjectLink> objectLinks, string relation) where T : KeepObject
        {
            // A null relation selects links of every relation.
            var links = objectLinks.Where(x => (relation == null) || (x.Relation == relation)).Select(x => x.LinkedObjectId);

            return await SecureQueryFor<T>(x => links.Contains(x.Id), "Read");
        }

        #endregion
    }
}
