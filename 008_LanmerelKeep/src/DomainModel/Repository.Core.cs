using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Lanmerel.Keep.Origo;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// The collections the static constructor (Repository.ConstructionAndObjectLinks.cs) opens from the settings'
    /// ConnectionString and DatabaseName, and the lookups every other piece starts from.
    /// </summary>
    public partial class Repository : IRepository
    {
        #region Collections

        public static IMongoClient Client { get; private set; }
        public static IMongoDatabase Database { get; private set; }
        public static IMongoCollection<KeepObject> KeepObjects { get; private set; }
        public static IMongoCollection<Image> Images { get; private set; }
        public static IMongoCollection<ObjectLock> ObjectLocks { get; private set; }
        public static IMongoCollection<ServerSettings> ServerSettings { get; private set; }
        public static IMongoCollection<Configuration> Configurations { get; private set; }
        public static IMongoCollection<OrigoMapping> OrigoMappings { get; private set; }
        public static IMongoCollection<OrigoCallbackRegistrationMapping> OrigoCallbackRegistrationMappings { get; private set; }
        public static IMongoCollection<UserKey> UsersKeys { get; private set; }
        public static IMongoCollection<EventMessage> Events { get; private set; }
        public static IMongoCollection<KeepObject> EventObjects { get; private set; }
        public static IMongoCollection<EventMessage> EventsQueue { get; private set; }
        public static IMongoCollection<OrigoAccessToken> OrigoAccessTokens { get; private set; }

        #endregion

        /// <summary>
        /// Where the repository hands the MQTT messages it builds (MqttData); the server has no MQTT
        /// connection, so nothing takes them.
        /// </summary>
        public EventAggregator EventAggregator { get; } = new EventAggregator();

        #region Filters

        /// <summary>
        /// Filters shared by the queries on KeepObjects.
        /// </summary>
        public static class Filters
        {
            public static FilterDefinition<KeepObject> NotDeleted =>
                Builders<KeepObject>.Filter.Eq(x => x.IsDeleted, false);

            /// <summary>
            /// The folder itself and everything below it.
            /// </summary>
            public static FilterDefinition<KeepObject> Folder(string folderId)
            {
                var id = folderId.AsObjectId();
                return Builders<KeepObject>.Filter.Or(
                    Builders<KeepObject>.Filter.Eq(x => x.Id, id),
                    Builders<KeepObject>.Filter.AnyEq(x => x.ParentFolderIds, id));
            }
        }

        #endregion

        #region Repository for a user

        /// <summary>
        /// The repository of a user by the user's id, without a password check.
        /// </summary>
        public static Task<Repository> GetRepositoryForUserAsync(string userId) => Create(userId);

        /// <summary>
        /// The repository of a user already found, without a password check.
        /// </summary>
        public static Task<Repository> GetRepositoryForUserAsync(User user) =>
            LoginAsync(user, user.PasswordPolicy);

        /// <summary>
        /// The repository of a user, checking the password and applying a new one.
        /// </summary>
        public static Task<Repository> GetRepositoryForUserAsync(User user, PasswordPolicy passwordPolicy, string password, string newPassword) =>
            LoginAsync(user, passwordPolicy, newPassword, password);

        /// <summary>
        /// Logs a user in to an instance by its fully qualified domain name.
        /// </summary>
        public static Task<Repository> GetRepositoryForUserAsync(string instanceFqdn, string username, string password,
            string newPassword = null, string oneTimePassword = null) =>
            LoginAsync(username, instanceFqdn, password, newPassword, oneTimePassword);

        /// <summary>
        /// The user's mobile number and current one time password (Repository.LoginAndPasswordChange.cs
        /// GetUserTwoFactorInfoAsync).
        /// </summary>
        public static Task<Tuple<string, string>> GetMobileNumberAndOneTimePasswordForUserAsync(string instanceName, string username) =>
            GetUserTwoFactorInfoAsync(username, instanceName);

        public static async Task<Instance> GetInstanceByFqdn(string fqdn)
        {
            try
            {
                var instance = await QueryFor<Instance>()
                    .Where(x => x.FullyQualifiedDomainName.ToLower() == fqdn.ToLower())
                    .SingleOrDefaultAsync();

                if (instance == null)
                    throw new KeepException(KeepExceptionMessages.InstanceDoesNotExist, $"Instance {fqdn} does not exist");

                return instance;
            }
            catch (InvalidOperationException ex)
            {
                throw new KeepException(KeepExceptionMessages.InstanceDoesNotExist, $"Database consistancy error, possible duplicate instance by fqdn: {fqdn}", ex);
            }
        }

        #endregion

        #region By id

        public async Task<IEnumerable<T>> GetByIdsAsync<T>(params ObjectId[] ids) where T : KeepObject
        {
            return await KeepObjects.OfType<T>().Find(Builders<T>.Filter.In(x => x.Id, ids)).ToListAsync();
        }

        /// <summary>
        /// The first of the objects by id, or null.
        /// </summary>
        public async Task<T> GetByIdAsync<T>(ObjectId[] ids, bool skipCollections) where T : KeepObject
        {
            return (await GetByIdsAsync<T>(ids)).FirstOrDefault();
        }

        /// <summary>
        /// An object in a folder by id, checked for the right; null when it can't be seen.
        /// </summary>
        public async Task<T> GetByIdAsync<T>(string folderId, string id, string action = null, ObjectId? linkId = null,
            bool bypassPermission = false, bool bypassScope = false) where T : KeepObject
        {
            var oid = (linkId ?? id.AsObjectId());
            var obj = await KeepObjects.OfType<T>().Find(x => x.Id == oid).SingleOrDefaultAsync();
            if (obj == null)
                return null;

            if (!bypassScope && !string.IsNullOrEmpty(folderId) && CurrentInstance != null
                && obj.InstanceScopeId != CurrentInstance.InstanceScopeId && obj.Id != CurrentInstance.Id
                && obj.Id != folderId.AsObjectId() && !obj.ParentFolderIds.Contains(folderId.AsObjectId()))
                return null;

            if (!bypassPermission && await HoldsRightAsync(obj, action ?? "Read") != true)
                return null;

            return obj;
        }

        public Task<T> GetByIdAsync<T, T1>(string folderId, string id, string action = null, ObjectId? linkId = null,
            bool bypassPermission = false, bool bypassScope = false) where T : KeepObject where T1 : KeepObject =>
            GetByIdAsync<T>(folderId, id, action, linkId, bypassPermission, bypassScope);

        /// <summary>
        /// Whether the current user holds the right for the action on the object, with the object.
        /// </summary>
        public async Task<(bool visible, T obj)> VerifyObjectVisiblity<T>(string id, string action) where T : KeepObject
        {
            var oid = id.AsObjectId();
            var obj = await KeepObjects.OfType<T>().Find(x => x.Id == oid && !x.IsDeleted).SingleOrDefaultAsync();
            if (obj == null)
                return (false, null);

            return (await HoldsRightAsync(obj, action) == true, obj);
        }

        private Task<bool?> HoldsRightAsync(KeepObject obj, string action) =>
            VerifyOperationRight((obj.InFolderId ?? obj.Id).ToString(), false, "KeepApi", obj.GetOpRightSystemName(), action, tags: obj.Tags);

        public async Task<T> SecureGetByIdAsync<T>(string id, string action) where T : KeepObject =>
            await SingleByIdAsync<T>(id, action);

        /// <summary>
        /// The error for an object that does not exist or that the user may not see.
        /// </summary>
        public KeepException CreateVisibilityException<T>() =>
            new KeepException(KeepExceptionMessages.ObjectNotFound, $"Unable to find {typeof(T).Name}");

        #endregion

        #region Find in folder

        /// <summary>
        /// The IRepository form of LiteralFindAsync (Repository.LiteralFind.cs), over objects not deleted.
        /// </summary>
        public Task<IFindFluent<T, T>> GetInFolderAsync<T>(Collections collectionName, string folderId, bool includeChildFolders = false,
            bool includeParents = false, bool onlyInScope = true, bool onlyInInstance = true, bool includeRoot = false,
            FilterDefinition<T> predicate = null, string action = "Read", bool bypassPermissions = false) where T : KeepObject =>
            LiteralFindAsync(collectionName, folderId, includeChildFolders, action, bypassPermissions, includeRoot, includeParents,
                onlyInInstance, onlyInScope, Builders<T>.Filter.And(Builders<T>.Filter.Eq(x => x.IsDeleted, false), predicate ?? Builders<T>.Filter.Empty));

        #endregion

        #region Events

        /// <summary>
        /// Publishes an event: the IRepository form of PublishEvent (Repository.Events.cs).
        /// </summary>
        public Task<EventMessage> PublishEventAsync(string folderId, string appKey, Moniker moniker, DateTime occuredOn, string clientDeviceId,
            BsonDocument eventData, bool bypassPermissions, bool bypassPush, params ObjectLink[] objectLinks) =>
            PublishEvent(appKey, moniker, folderId, clientDeviceId, occuredOn, eventData, objectLinks, bypassPermissions, bypassPush);

        #endregion

        #region Forms the callers use of members held under other names

        public Task<IEnumerable<EventMessageSummary>> GetMostRecentEventMessageForLinkedObjects(string folderId, DateTime since, string[] keys) =>
            GetMostRecentEventMessageAsync(since, keys, folderId);

        public Task<IEnumerable<MobilePlatformAppEndpoint>> GetMobilePlatformAppEndpointsSubscribedForEventAsync(EventMessage eventMessage) =>
            MobileEndPointsForEventMessageAsync(eventMessage);

        public Task<IEnumerable<Person>> GetPeopleFromEventBatchAsync(string folderId, string batchId) =>
            RelatedPersons(folderId, batchId);

        public Task<IEnumerable<Attendee>> GetAttendeesForDorveviaControllerAsync(string id) =>
            GetAttendeesWithControllerAccessAsync(id);

        public Task<IEnumerable<Person>> GetPeopleForDorveviaControllerAsync(string folderId, string id) =>
            GetPeopleWithControllerAccessAsync(id);

        public Task<Schedule> DeleteScheduleAsync(string folderId, string id) => DeleteAsync<Schedule>(folderId, id);

        /// <summary>
        /// The people linked to the access level (relation "AccessLevel").
        /// </summary>
        public Task<IEnumerable<Person>> GetPeopleForAccessLevelAsync(string folderId, string id) =>
            GetReferencingObjectsAsync<Person>(folderId, id, "AccessLevel");

        /// <summary>
        /// Takes everyone out of the area (Repository.AreaHolidayMonikerUpdates.cs ChangeLocationOfAreaAsync).
        /// </summary>
        public Task<Tuple<LocalArea, long>> ClearAllPeopleFromAreaAsync(string id) => ChangeLocationOfAreaAsync(id, null);

        public Task<T> DeleteAsync<T>(string folderId, string id, bool obliterate = false) where T : KeepObject =>
            DeleteObjectAsync<T>(id);

        public Task SetHasImageFlagForAcknowledgementAsync(ObjectId eventId, ObjectId ackId, bool value) =>
            UpdateEventAsync(eventId, ackId, value);

        public Task<string> GetInstanceTypeAsync(string instanceId) => GetInstanceTypeAsString(instanceId);

        public Task<bool> VerifyInstanceLicense(string instanceId, string feature, Func<long, bool> test) =>
            LicenseFeatureIsTrueAsync(feature, instanceId, test);

        /// <summary>
        /// A free pin code between the bounds (Repository.EventFeedAndFolders.cs GetNextFreePinCode).
        /// </summary>
        public Task<long> GetRandomPinAsync(string folderId, long lowValue, long highValue) =>
            GetNextFreePinCode(folderId, lowValue, highValue);

        #endregion

        #region Two factor

        /// <summary>
        /// Time based one time passwords (30 second steps, HMAC-SHA1) keyed with the secret's ASCII
        /// bytes (the otpauth secret CurrentUserController shows is their base32), for the current
        /// step and the given number of steps either side of it.
        /// </summary>
        public static IEnumerable<string> GetTfaPasswords(string encodedSecret, int adjacent, int digits)
        {
            var key = System.Text.Encoding.ASCII.GetBytes(encodedSecret);
            var step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
            var modulo = (int)Math.Pow(10, digits);
            using (var hmac = new HMACSHA1(key))
            {
                for (var s = step - adjacent; s <= step + adjacent; s++)
                {
                    var counter = BitConverter.GetBytes(s);
                    if (BitConverter.IsLittleEndian) Array.Reverse(counter);
                    var hash = hmac.ComputeHash(counter);
                    var offset = hash[hash.Length - 1] & 0x0f;
                    var binary = ((hash[offset] & 0x7f) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
                    yield return (binary % modulo).ToString().PadLeft(digits, '0');
                }
            }
        }

        public IEnumerable<string> GetTfaPasswordsForCurrentUser(int adjacent, int digits = 6) =>
            string.IsNullOrEmpty(CurrentUser.EncodedSecret)
                ? Enumerable.Empty<string>()
                : GetTfaPasswords(CurrentUser.EncodedSecret, adjacent, digits);

        #endregion
    }
}
