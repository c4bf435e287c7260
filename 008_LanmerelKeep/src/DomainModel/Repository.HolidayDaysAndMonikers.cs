/*
 * Serves holiday days and per-object annotations, all stored in the single KeepObjects collection
 * and told apart by the "_t" discriminator. A folder can subscribe to a master holiday day, which
 * creates a copy carrying a "MasterHolidayDay" ObjectLink back to the master.
 * GetMasterHolidayDaysAsync lists the masters a folder may subscribe to. UpdateLinkedHolidayDays
 * pushes a master's changes to its copies, and BreakHolidayDayLink detaches them. The moniker,
 * metadata, tag, note and CommonName methods load the target through SingleByIdAsync with the
 * needed CrudOperation, then send a targeted MongoDB update on one field or array. Several of them
 * return a before/after pair for the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Lanmerel.Keep.WebApi.Model;
using MongoDB.Driver;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Serilog;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        /// <summary>
        /// Looks up the area first, because its InstanceScopeId and Id are both needed in the
        /// filter. AnyEq on "_t" matches when the discriminator equals "Person" or is an array that
        /// contains it.
        /// </summary>
        public async Task<IEnumerable<Person>> GetAllPeopleInAreaAsync(string id)
        {
            var area = await SingleByIdAsync<LocalArea>(id);

            // ElemMatch forces Relation "InArea" and the area id onto the same link. Two plain Eq
            // filters on ObjectLinks could be satisfied by two different links, one with each
            // value.
            var filter = Builders<Person>.Filter.And(
                // Filter for people who are BOTH in the same Instance
                Builders<Person>.Filter.Eq(x => x.InstanceScopeId, area.InstanceScopeId),
                Builders<Person>.Filter.AnyEq("_t", "Person"),
                // AND linked TO the area
                Builders<Person>.Filter.ElemMatch(x => x.ObjectLinks, Builders<ObjectLink>.Filter.And(
                    Builders<ObjectLink>.Filter.Eq(l => l.Relation, "InArea"),
                    Builders<ObjectLink>.Filter.Eq(l => l.LinkedObjectId, area.Id)
                )));

            return await KeepObjects.OfType<Person>().Find(filter).ToListAsync();
        }

        /// <summary>
        /// Returns HolidayTypesConfiguration.Default when no "HolidayTypes" configuration is stored
        /// for the instance. Otherwise it casts the stored Setting, which must therefore hold a
        /// HolidayTypesConfiguration.
        /// </summary>
        public async Task<HolidayTypesConfiguration> GetHolidayTypesConfigurationAsync(ObjectId instanceId)
        {
            var instance = await SingleByIdAsync<Instance>(instanceId, CrudOperation.Read);
            var configObject = await GetConfigurationAsync("HolidayTypes", instance.Id);
            if(configObject == null)
            {
                return HolidayTypesConfiguration.Default;
            }
            return (HolidayTypesConfiguration)configObject.Setting;
        }

        /// <summary>
        /// Loading the instance with CrudOperation.Update comes before the write. The Configuration
        /// is keyed by InstanceId and System "HolidayTypes", the same pair that
        /// GetHolidayTypesConfigurationAsync reads back.
        /// </summary>
        public async Task<Configuration> SetHolidayTypesConfigurationAsync(ObjectId instanceId, HolidayTypesConfiguration holidayTypesConfiguration)
        {
            var instance = await SingleByIdAsync<Instance>(instanceId, CrudOperation.Update);
            var configuration = new Configuration {InstanceId = instance.Id, System = "HolidayTypes",
                 Setting = holidayTypesConfiguration};
            return await SetConfigurationAsync(configuration);
        }

        /// <summary>
        /// The checks run in a fixed order before anything is written: Create permission on the
        /// folder, the master flag, the cross-instance opt-in, VarInstance ancestry, no
        /// self-subscription, and no existing subscription. Only then is the linked copy added to
        /// the folder.
        /// </summary>
        public async Task<HolidayDay> AddMasterHolidayDayAsync(string folderId, string masterHolidayDayId)
        {
            // The loaded Folder is named instance. Its InstanceScopeId and ResourceInstanceId are
            // what every later check compares against.
            var folderObject = folderId.AsObjectId();
            var instance = await SingleByIdAsync<Folder>(folderObject);

            var createAccess = await VerifyOperationRight(folderId, false, "KeepApi",
                nameof(HolidayDay), CrudOperation.Create);
            // createAccess is a nullable bool, so a null answer is treated the same as a refusal.
            if (!(createAccess ?? false))
                throw new KeepException(KeepExceptionMessages.PermissionsError, "Missing Create permission for HolidayDay");

            var instanceSettings = await GetInstanceSettings(folderId);

            var masterHolidayDay = await OpenGetByIdAsync<HolidayDay>(masterHolidayDayId.AsObjectId());

            if (!masterHolidayDay.IsMaster)
                throw new KeepException(KeepExceptionMessages.NotMasterHoliday, "Unable to subscribe, holidayday is not marked as master");

            // A master from another instance scope needs MasterHolidayOptIn. For example, a master
            // in scope A imported into a folder in scope B throws here when opt-in is false, but
            // passes when both are in scope A.
            if ( !instanceSettings.MasterHolidayOptIn && masterHolidayDay.InstanceScopeId != instance.InstanceScopeId)
                throw new KeepException(KeepExceptionMessages.MasterHolidayOptInNotSet, "Trying to import a MasterHoldiay from outside the Instance, but Master Holiday OptIn is false");
            // Only can add holidays from VarInstance

            if (masterHolidayDay.InstanceScopeId != instance.InstanceScopeId)
            {
                // Fetches every Instance document among the folder instance's ParentFolderIds, so
                // the candidates are the instance's Instance-typed ancestors. If there are none,
                // First below throws InvalidOperationException.
                var instanceObject = await OpenGetByIdAsync<Instance>(instance.InstanceScopeId);

                var instancePathIds = await KeepObjects.OfType<Instance>().Find(
                                                  Builders<Instance>.Filter.And(
                                                        Builders<Instance>.Filter.Eq("_t", "Instance"),
                                                        Builders<Instance>.Filter.In(x => x.Id, instanceObject.ParentFolderIds)
                                                 )).ToListAsync();

                // The ancestor with the longest ParentFolderIds is the deepest one, which is the
                // nearest to the target. For example, ancestors with path lengths 1 and 3 give the
                // one with 3.
                var varInstance = instancePathIds.OrderByDescending(x => x.ParentFolderIds.Length).First();

                var instanceType = await GetInstanceTypeAsync(varInstance.Id.ToString());
                if (instanceType != "VarInstance")
                    throw new KeepException(KeepExceptionMessages.NotVarInstance,
                        $"Trying to import a MasterHoliday from an instance ({varInstance.CommonName}) that is not an VAR Instance (is {instanceType} type)");

                // A master from a VarInstance only qualifies when that VarInstance is the nearest
                // Instance ancestor. A master from a higher ancestor is rejected.
                if (varInstance.Id != masterHolidayDay.InstanceScopeId)
                    throw new KeepException(KeepExceptionMessages.NotVarInstance, "Trying to import a MasterHoliday from a VAR instance that does not manage the target Instance");
            }

            // Cannot subscribe to itself
            if (masterHolidayDay.InstanceScopeId == instance.InstanceScopeId &&
                masterHolidayDay.ResourceInstanceId == instance.ResourceInstanceId)
                throw new KeepException(KeepExceptionMessages.CanntoSubscribeMasterHolidayDayToItself, "Trying to subscribe to a master holiday in the same instance.  Cannot subscribe to itself");

            // Only subscribe once in each POR Instance
            var check = await KeepObjects.OfType<HolidayDay>().Find(
                                                           Builders<HolidayDay>.Filter.And(
                                                                Builders<HolidayDay>.Filter.Eq("_t", "HolidayDay"),
                                                                Builders<HolidayDay>.Filter.Eq(x => x.ResourceInstanceId, instance.ResourceInstanceId),
                                                                Builders<HolidayDay>.Filter.ElemMatch(x => x.ObjectLinks,
                                                                    Builders<ObjectLink>.Filter.And(
                                                                        Builders<ObjectLink>.Filter.Eq(l => l.Relation, "MasterHolidayDay"),
                                                                        Builders<ObjectLink>.Filter.Eq(l => l.LinkedObjectId, masterHolidayDay.Id)
                                                                    )
                                                                )
                                                            )).AnyAsync();
            // check is true when any HolidayDay with this folder's ResourceInstanceId already
            // links to this master. This limits each master to one copy per resource instance,
            // even across different folders.
            if (check)
                throw new KeepException(KeepExceptionMessages.HolidayDayAlreadySubscribed, "Cannot add master holiday day.  This holiday day is already subscribed in this instance");

            // The copy takes the name, day, ForDays and even IsMaster from the master. Its
            // "MasterHolidayDay" link is what keeps it out of GetMasterHolidayDaysAsync, and it is
            // what UpdateLinkedHolidayDays and BreakHolidayDayLink search for.
            var linkedHolidayday = new HolidayDay()
            {
                CommonName = masterHolidayDay.CommonName,
                DayOfHoliday = masterHolidayDay.DayOfHoliday,
                ForDays = masterHolidayDay.ForDays,
                IsMaster = masterHolidayDay.IsMaster,
                ObjectLinks = new[] { masterHolidayDay.AsObjectLink("MasterHolidayDay") },
            };

            // AddAsync places the copy in the folder given by folderId, not in the master's
            // folder.
            return await AddAsync<HolidayDay>(linkedHolidayday, folderId);
        }

        /// <summary>
        /// The first query returns originals only: masters stored directly in the instance-scope
        /// folder, with no "MasterHolidayDay" link, and from a different ResourceInstanceId. The Ne
        /// condition hides a resource instance's own masters from itself.
        /// </summary>
        public async Task<IEnumerable<HolidayDay>> GetMasterHolidayDaysAsync(string folderId)
        {
            var instance = await SingleByIdAsync<Folder>(folderId.AsObjectId());
            var instanceSettings = await GetInstanceSettings(folderId);
            var result = await KeepObjects.OfType<HolidayDay>().Find(
                    Builders<HolidayDay>.Filter.And(
                        Builders<HolidayDay>.Filter.Eq("_t", "HolidayDay"),
                        Builders<HolidayDay>.Filter.Eq(x => x.IsMaster, true),
                        Builders<HolidayDay>.Filter.Eq(x => x.InFolderId, instance.InstanceScopeId),
                        Builders<HolidayDay>.Filter.Not(
                            Builders<HolidayDay>.Filter.ElemMatch(x => x.ObjectLinks,
                                Builders<ObjectLink>.Filter.Eq(x => x.Relation, "MasterHolidayDay"))),
                        Builders<HolidayDay>.Filter.Ne(x => x.ResourceInstanceId, instance.ResourceInstanceId)
                        )).ToListAsync();

            // With opt-in, masters held by the nearest Instance ancestor are added too. That
            // ancestor is chosen the same way as in AddMasterHolidayDayAsync and must be a
            // VarInstance, or the whole call throws.
            if (instanceSettings.MasterHolidayOptIn)
            {
                var instanceObject = await OpenGetByIdAsync<Instance>(instance.InstanceScopeId);

                var instancePathIds = await KeepObjects.OfType<Instance>().Find(
                                                 Builders<Instance>.Filter.And(
                                                       Builders<Instance>.Filter.Eq("_t", "Instance"),
                                                       Builders<Instance>.Filter.In(x => x.Id, instanceObject.ParentFolderIds)
                                                )).ToListAsync();

                var varInstance = instancePathIds.OrderByDescending(x => x.ParentFolderIds.Length).First();

                var instanceType = await GetInstanceTypeAsync(varInstance.Id.ToString());
                if (instanceType != "VarInstance")
                    throw new KeepException(KeepExceptionMessages.NotVarInstance,
                        $"Trying to list MasterHolidays from an instance ({varInstance.CommonName}) that is not an Var Instance (is {instanceType} instance)");

                // This query has no ResourceInstanceId condition, so every original master stored
                // directly in the VarInstance qualifies.
                var masterHolidayDaysInDifferentVarInstance = await KeepObjects.OfType<HolidayDay>().Find(
                                              Builders<HolidayDay>.Filter.And(
                                                Builders<HolidayDay>.Filter.Eq("_t", "HolidayDay"),
                                                Builders<HolidayDay>.Filter.Eq(x => x.IsMaster, true),
                                                Builders<HolidayDay>.Filter.Not(
                                                    Builders<HolidayDay>.Filter.ElemMatch(x => x.ObjectLinks,
                                                        Builders<ObjectLink>.Filter.Eq(x => x.Relation, "MasterHolidayDay"))),
                                                Builders<HolidayDay>.Filter.Eq(x => x.InFolderId, varInstance.Id)
                                                  )).ToListAsync();
                // Appends only the VarInstance masters that are not already in result, as judged
                // by HolidayDay's equality.
                result.AddRange(masterHolidayDaysInDifferentVarInstance.Except(result));
            }

            return result;
        }

        /// <summary>
        /// Detaches every copy of the master at once. The filter and the PullFilter both match
        /// Relation and LinkedObjectId, so only the link to this master is removed. Other links
        /// stay, and the copies keep their current name and dates.
        /// </summary>
        internal async Task BreakHolidayDayLink(HolidayDay masterHoliday)
        {
            await KeepObjects.OfType<HolidayDay>().UpdateManyAsync(
                        Builders<HolidayDay>.Filter.And(
                            Builders<HolidayDay>.Filter.Eq("_t", "HolidayDay"),
                            Builders<HolidayDay>.Filter.ElemMatch(x => x.ObjectLinks, Builders<ObjectLink>.Filter.And(
                                Builders<ObjectLink>.Filter.Eq(l => l.Relation, "MasterHolidayDay"),
                                Builders<ObjectLink>.Filter.Eq(l => l.LinkedObjectId, masterHoliday.Id)
                            ))),
                        Builders<HolidayDay>.Update.PullFilter(x => x.ObjectLinks,
                            o => o.Relation == "MasterHolidayDay" && o.LinkedObjectId == masterHoliday.Id)
                            );
        }

        /// <summary>
        /// Copies the three fields a subscription mirrors (CommonName, ForDays, DayOfHoliday) from
        /// the master into each copy. Each copy gets a $set on just those fields, so its links,
        /// folder and other data are left untouched.
        /// </summary>
        internal async Task UpdateLinkedHolidayDays(HolidayDay masterHoliday)
        {
            var linkedHolidaydays = await KeepObjects.OfType<HolidayDay>().Find(
                    Builders<HolidayDay>.Filter.And(
                        Builders<HolidayDay>.Filter.Eq("_t", "HolidayDay"),
                        Builders<HolidayDay>.Filter.ElemMatch(x => x.ObjectLinks, Builders<ObjectLink>.Filter.And(
                            Builders<ObjectLink>.Filter.Eq(l => l.Relation, "MasterHolidayDay"),
                            Builders<ObjectLink>.Filter.Eq(l => l.LinkedObjectId, masterHoliday.Id)
                                ))))
                .ToListAsync();

            // The updates run concurrently and are all awaited, so this method returns only after
            // the linked copies are written, and a failed update reaches the caller.
            await Task.WhenAll(linkedHolidaydays.Select(async linkedHolidayday =>
            {
                linkedHolidayday.CommonName = masterHoliday.CommonName;
                linkedHolidayday.ForDays = masterHoliday.ForDays;
                linkedHolidayday.DayOfHoliday = masterHoliday.DayOfHoliday;
                await KeepObjects.OfType<HolidayDay>().UpdateOneAsync(
                    Builders<HolidayDay>.Filter.And(
                        Builders<HolidayDay>.Filter.Eq("_t", "HolidayDay"),
                        Builders<HolidayDay>.Filter.Eq(x => x.Id, linkedHolidayday.Id)
                    ),
                    Builders<HolidayDay>.Update
                        .Set(x => x.CommonName, linkedHolidayday.CommonName)
                        .Set(x => x.ForDays, linkedHolidayday.ForDays)
                        .Set(x => x.DayOfHoliday, linkedHolidayday.DayOfHoliday)
                );
            }));
        }

        /// <summary>
        /// The search is scoped to objects whose ParentFolderIds contain CurrentInstance. Namespace
        /// and nickname must both match on the same moniker element.
        /// </summary>
        public async Task<T> GetByMonikerAsync<T>(string @namespace, string nickname) where T : KeepObject
        {
            return await SingleByPredicateAsync<T>(
                    o => o.ParentFolderIds.Contains(CurrentInstance.Id) && o.Monikers.Any(m => m.Namespace == @namespace && m.Nickname == nickname),
                    CrudOperation.Read);
        }

        /// <summary>
        /// The target must be loadable with CrudOperation.Update before its monikers are changed.
        /// </summary>
        public async Task SetMonikerAsync(string folderId, string id, Moniker moniker)
        {
            var item = await SingleByIdAsync<KeepObject>(id, CrudOperation.Update);

            try
            {
                // Remove both the old versions of the namespace and nickname values,
                // then add the new moniker
                var pullBuilder = Builders<KeepObject>.Update.PullFilter(o => o.Monikers, m => m.Namespace == moniker.Namespace || m.Nickname == moniker.Nickname);
                var addBuilder = Builders<KeepObject>.Update.AddToSet(o => o.Monikers, moniker);
                // Pulls any moniker with the same namespace or the same nickname, and the new moniker
                // is then added. Both changes touch the same array, so each goes out as its own
                // UpdateOneAsync call.
                await KeepObjects.UpdateOneAsync(
                    Builders<KeepObject>.Filter.Eq(p => p.Id, item.Id),
                    pullBuilder);
                // For example, monikers (ns1,a) and (ns2,b) with a new moniker (ns1,b): the pull
                // removes both, and this call stores (ns1,b). If this second call fails, the pull
                // already done stays in place.
                await KeepObjects.UpdateOneAsync(
                    Builders<KeepObject>.Filter.Eq(p => p.Id, item.Id),
                    addBuilder);
            }
            catch (Exception exception)
            {
                // Duplicate keys will throw, for now tell the client they are using
                // a value combination already in use
                if (exception.Message.Contains("duplicate key"))
                    throw new KeepException(KeepExceptionMessages.InvalidMoniker, "Unable to add Moniker, the Namespace and Nickname combination is not unique.");
                else
                    throw exception;
            }
        }

        /// <summary>
        /// Return a "Set" rather than just a single item.
        /// If an item is not found or not authorized, it will not appear in the result
        /// </summary>
        public async Task<IEnumerable<T>> GetSetByIdsAsync<T>(string[] keys) where T : KeepObject
        {
            // Each key is parsed into an ObjectId. Ids that are missing or not readable under
            // SecureQueryFor simply leave the result shorter than keys.
            var ids = keys.Select(x => x.AsObjectId()).ToArray();
            return await SecureQueryFor<T>(x => ids.Contains(x.Id), CrudOperation.Read);
        }

        /// <summary>
        /// return a "Set" of items that match any of the supplied namespace and nickname
        /// values
        /// If an item is not found or not authorized, it will not appear in the result
        /// </summary>
        public async Task<IEnumerable<T>> GetSetByMonikersAsync<T>(string @namespace, string[] nicknames) where T : KeepObject
        {
            // Accepts between 1 and 500 nicknames. Both an empty array and, for example, 501
            // nicknames throw QueryTooLarge.
            if (nicknames.Count() == 0 ||
                nicknames.Count() > 500)
            {
                throw new KeepException(KeepExceptionMessages.QueryTooLarge, "Limit 500 get by moniker");
            }

            return await SecureQueryFor<T>(
                    x => x.Monikers.Any(m => m.Namespace == @namespace && nicknames.Contains(m.Nickname)),
                    CrudOperation.Read);

        }

        /// <summary>
        /// Metadata holds one entry per application. The index is found in the loaded item, and
        /// DefaultIfEmpty(-1) gives -1 when no entry exists. For example, entries [A, B] and
        /// application "B" give index 1, which replaces Metadata.1. Application "C" gives -1, which
        /// appends a new entry.
        /// </summary>
        public async Task<Tuple<KeepObject, KeepObject>> SetMetadataAsync(string folderId, string id, string application, BsonDocument metadata)
        {
            var item = await SingleByIdAsync<KeepObject>(id, CrudOperation.Update);
            var index = item.Metadata.Select((value, i) => new { i, value })
                            .Where(p => p.value.Application == application)
                            .Select(p => p.i).DefaultIfEmpty(-1).First();

            UpdateDefinition<KeepObject> update;
            var updatedValue = new Metadata
            {
                Application = application,
                Values = metadata
            };

            // The positional Set replaces the whole entry, so the old Values are not merged with
            // the new document.
            if (index >= 0)
                update = Builders<KeepObject>.Update.Set(x => x.Metadata[index], updatedValue);
            else
                update = Builders<KeepObject>.Update.AddToSet(x => x.Metadata, updatedValue);

            var filterDef = Builders<KeepObject>.Filter.Eq(x => x.Id, item.Id);
            // The before snapshot is re-read from the collection right before the update, so the
            // returned pair shows the stored state on either side of the write.
            item = KeepObjects.FindAsync(filterDef).Result.SingleOrDefault();
            await KeepObjects.UpdateOneAsync(filterDef, update);
            var updated = KeepObjects.FindAsync(filterDef).Result.SingleOrDefault();

            return new Tuple<KeepObject, KeepObject>(item, updated);
        }

        /// <summary>
        /// An empty id reads the folder's own metadata. The method returns null when the
        /// application has no entry, and SingleOrDefault throws if the application appears twice.
        /// </summary>
        public async Task<BsonDocument> GetMetadataAsync(string folderId, string id, string application)
        {
            KeepObject item;

            // Allow empty string as alias for instance, which still may be specified by name
            if (string.IsNullOrEmpty(id))
                item = await SingleByIdAsync<Folder>(folderId, CrudOperation.Read);
            else
                item = await SingleByIdAsync<KeepObject>(id, CrudOperation.Read);

            var result = item.Metadata.SingleOrDefault(x => x.Application == application);

            return result?.Values;
        }

        public async Task<Tuple<KeepObject, KeepObject>> RemoveMetadataAsync(string folderId, string id, string application)
        {
            // The application name is required, since it is the only key PullFilter uses to pick
            // entries.
            if (string.IsNullOrEmpty(application))
                throw new KeepException(KeepExceptionMessages.ValueCannotBeNull, "Must supply and application name");

            var item = await SingleByIdAsync<KeepObject>(id, CrudOperation.Update);
            // Pulls every entry for the application, so duplicates are removed together.
            var update = Builders<KeepObject>.Update.PullFilter(x => x.Metadata, m => m.Application == application);
            var filterDef = Builders<KeepObject>.Filter.Eq(x => x.Id, item.Id);

            // The before and after documents are both read straight from the collection around the
            // update and returned as a pair.
            item = (await KeepObjects.FindAsync(filterDef)).SingleOrDefault();
            await KeepObjects.UpdateOneAsync(filterDef, update);
            var updated = (await KeepObjects.FindAsync(filterDef)).SingleOrDefault();

            return new Tuple<KeepObject, KeepObject>(item, updated);
        }

        /// <summary>
        /// Only a moniker matching both namespace and nickname is pulled. SetMonikerAsync, by
        /// contrast, pulls on either value.
        /// </summary>
        public async Task RemoveMonikerAsync(string folderId, string id, string @namespace, string nickname)
        {
            if (string.IsNullOrEmpty(@namespace) || string.IsNullOrEmpty(nickname))
                throw new KeepException(KeepExceptionMessages.ValueCannotBeNull, "Must supply both namespace and nickname when removing a moniker");

            var item = await SingleByIdAsync<KeepObject>(id, CrudOperation.Update);

            var update = Builders<KeepObject>.Update.PullFilter(x => x.Monikers, m => m.Namespace == @namespace && m.Nickname == nickname);
            var filterDef = Builders<KeepObject>.Filter.Eq(x => x.Id, item.Id);

            await KeepObjects.UpdateOneAsync(filterDef, update);
        }

        public async Task<Tuple<KeepObject, KeepObject>> UpdateCommonName(string folderId, string id, string commonName)
        {
            if (string.IsNullOrEmpty(commonName))
                throw new KeepException(KeepExceptionMessages.ValueCannotBeNull, "Must supply a CommonName value");

            var item = await SingleByIdAsync<KeepObject>(id, CrudOperation.Update);

            // Round-tripping through BSON gives before as a separate object. Setting
            // item.CommonName later therefore leaves before holding the old name.
            var bson = item.ToBsonDocument();

            var before = BsonSerializer.Deserialize<KeepObject>(bson);

            var update = Builders<KeepObject>.Update.Set(x => x.CommonName, commonName);
            var filterDef = Builders<KeepObject>.Filter.Eq(x => x.Id, item.Id);

            var updateResult = await KeepObjects.UpdateOneAsync(filterDef, update);
            // IsModifiedCountAvailable will be false if an update occurs but no changes were made.
            if (updateResult.IsModifiedCountAvailable && updateResult.ModifiedCount > 0)
            {
                // Runs only when a document actually changed. For example, renaming to the current
                // name gives ModifiedCount 0, so neither item nor the links are touched.
                // UpdateCommonNameLinks is not awaited, and its failures only reach the log
                // through the continuation.
                item.CommonName = commonName;
                UpdateCommonNameLinks(item, commonName).ContinueWith(t =>
                {
                    if (t.IsFaulted)
                        Log.Error(t.Exception, "Unexpected error in UpdateCommonNameLinks");
                });
            }
            return new Tuple<KeepObject, KeepObject>(before, item);
        }

        /// <summary>
        /// AddToSet stores a tag only once. A new tag returns (item before, document after, true).
        /// A tag already present matches but modifies nothing, so it returns (item, item, false).
        /// Any other result returns nulls with false.
        /// </summary>
        public async Task<Tuple<KeepObject, KeepObject, bool>> AddTagAsync(string folderId, string id, string tag)
        {
            var item = await SingleByIdAsync<KeepObject>(id, CrudOperation.Update);
            var update = Builders<KeepObject>.Update.AddToSet(x => x.Tags, tag);
            var filter = Builders<KeepObject>.Filter.Eq(x => x.Id, item.Id);
            var result = await KeepObjects.UpdateOneAsync(filter, update);
            var after = await KeepObjects.Find(filter).SingleAsync();
             
            if (result.IsModifiedCountAvailable && result.ModifiedCount == 1)
            {
                return new Tuple<KeepObject, KeepObject, bool>(item, after, true);
            }
            else if (result.IsAcknowledged && result.MatchedCount == 1 && result.ModifiedCount == 0)
            {
                return new Tuple<KeepObject, KeepObject, bool>(item, item, false);
            }

            // If it wasn't properly acknowledged then who cares about the tags value?
            return new Tuple<KeepObject, KeepObject, bool>(null, null, false);
        }

        public async Task<Tuple<KeepObject, Note>> SetNoteAsync(string folderId, string id, Note note)
        {
            var item = await SingleByIdAsync<KeepObject>(id, CrudOperation.Update);
            // Giving each note a fresh Key makes it differ from every stored note, so AddToSet
            // always appends it. The caller's Note object is changed too.
            note.Key = ObjectId.GenerateNewId();
            await KeepObjects.UpdateOneAsync(
                Builders<KeepObject>.Filter.Eq(p => p.Id, item.Id),
                Builders<KeepObject>.Update.AddToSet(p => p.Notes, note));

            // The returned item is updated in memory to match the write instead of being re-read.
            item.Notes = item.Notes.Concat(new[] { note }).ToArray();
            return new Tuple<KeepObject, Note>(item, note);
        }

        public async Task<Tuple<KeepObject, Note>> RemoveNoteAsync(string folderId, string id, string key)
        {
            var item = await SingleByIdAsync<KeepObject>(id, CrudOperation.Update);
            var note = default(Note);
            ObjectId objectId;
            // Rejects keys that are not valid ObjectIds before anything is looked up.
            if (ObjectId.TryParse(key, out objectId) == false) throw new KeepException(KeepExceptionMessages.ArgumentNotAnObjectId, "Invalid Key");
            note = item.Notes.SingleOrDefault(p => p.Key == objectId);
            // When no note has this key, the method returns the item with a default Note and
            // writes nothing. SingleOrDefault throws if two notes share the key.
            if (Equals(note, default(Note))) return new Tuple<KeepObject, Note>(item, note);
            await KeepObjects.UpdateOneAsync(
                Builders<KeepObject>.Filter.Eq(p => p.Id, item.Id),
                Builders<KeepObject>.Update.PullFilter(p => p.Notes, p => p.Key == note.Key));

            // note is the instance taken from item.Notes, so Except removes it from the returned
            // copy to match the PullFilter.
            item.Notes = item.Notes.Except(new[] { note }).ToArray();
            return new Tuple<KeepObject, Note>(item, note);
        }
    }
}
