/*
 * Bulk-inserts keep objects into a folder, and removes object links either from one object or from
 * every object in the collection. AddAsync rejects batches with duplicate monikers and checks
 * Create permission. It then copies the parent folder's ancestry and instance-scope links onto
 * each object before one InsertMany call. RemoveLinkByTypeAsync loads the owner and the linked
 * targets, runs Read and RemoveLink permission checks unless bypassed, and writes back the reduced
 * link array. ClearObjectLinks pulls every link to a given id across the KeepObjects collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Bson.Serialization.Options;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Nito.AsyncEx;
using Serilog;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        /// <summary>
        /// Add new base object.
        /// </summary>
        /// <exception cref="KeepException"></exception>
        public virtual async Task<int> AddAsync<T>(T[] keepObjects, ObjectId parentFolderId) where T : KeepObject
        {
            // A null or empty array returns 0 before any permission check or database call.
            if (keepObjects?.Any() != true)
            {
                return 0;
            }

            var monikers = keepObjects.SelectMany(x => x.Monikers).ToArray();
            if(monikers != null && monikers.Length > 0)
            {
                // Duplicates are found only within this batch, keyed on namespace and nickname
                // joined together.
                var monikerDuplicates = monikers.GroupBy(m => m.Namespace + m.Nickname).Any(g => g.Count() > 1);
                if(monikerDuplicates)
                {
                    throw new KeepException(KeepExceptionMessages.CannotInsertDuplicateMoniker, "Duplicate moniker detected in batch");
                }
            }

            var first = keepObjects.First();
            // Only the first object's op-right name is checked, so it stands for the whole batch.
            var opRightSystemName = first.GetOpRightSystemName();
            if (await VerifyOperationRight(parentFolderId.ToString(), false, "KeepApi", opRightSystemName, "Create") != true)
            {
                throw new KeepException(KeepExceptionMessages.PermissionsError, $"Missing Create Permission for {opRightSystemName}");
            }
            var parentFolder = await OpenGetByIdAsync<Folder>(parentFolderId);

            foreach (var keepObject in keepObjects)
            {
                if (keepObject.Id == ObjectId.Empty)
                {
                    // An empty id is replaced so each inserted document gets its own id.
                    keepObject.Id = ObjectId.GenerateNewId();

                    Log.Warning("Received item {commonName} with an Empty ID. New id is assigned. {id}", keepObject.CommonName, keepObject.Id.ToString());
                }
                keepObject.InFolderId = parentFolderId;
                // The ancestry lists the parent first, then the parent's own ancestors: a parent P
                // with ancestors [R] gives [P, R].
                keepObject.ParentFolderIds = new[] {parentFolder.Id }.Concat(parentFolder.ParentFolderIds).ToArray();
                // The parent's existing InstanceScope or InInstance link is reused, and the parent
                // itself becomes the link when it has none. SingleOrDefault throws if the parent
                // holds more than one link of the same relation.
                keepObject.SetInstanceScope(parentFolder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope") ?? parentFolder.AsObjectLink("InstanceScope"),
                    parentFolder.ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance") ?? parentFolder.AsObjectLink("InInstance"));

                var vi = keepObject as IVerifyInstance;
                if (vi != null)
                {
                    // The hook runs after the folder fields are set and before the insert, so it
                    // can see them.
                    await vi.BeforeAdd(this);
                }
            }

            await KeepObjects.InsertManyAsync(keepObjects);
            // The result is the array length, not a count read back from the insert.
            return keepObjects.Length;
        }

        public virtual async Task<Tuple<T, IEnumerable<T1>>> RemoveLinkByTypeAsync<T, T1>(string id, string relation, string folderId, string linkedObjectId, bool bypassPermissions = false) where T : KeepObject, new()
            where T1 : KeepObject, new()
        {
            // This relation is blocked even when bypassPermissions is true.
            if (relation == "MasterHolidayDay")
            {
                throw new KeepException(KeepExceptionMessages.InvalidOperation, "Direct management of linked HolidayDays is not permitted.");
            }

            var obj = await OpenGetByIdAsync<T>(id.AsObjectId());

            if (obj == null)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, $"Unable to find {typeof(T).Name} with id {id}");
            }

            if (obj is Folder && string.IsNullOrEmpty(folderId))
            {
                // For a folder with no folderId given, the folder itself becomes the permission
                // context.
                folderId = ((Folder)(KeepObject)obj).Id.ToString();
            }

            // An empty linkedObjectId selects every link of the relation; otherwise only links to
            // that id are selected.
            var linksToRemove = obj.ObjectLinks.Where(x => x.Relation == relation && (string.IsNullOrEmpty(linkedObjectId) || x.LinkedObjectId == linkedObjectId.AsObjectId())).ToArray();

            // If we can't find the link to update, that's fine...
            if (linksToRemove.Any())
            {
                var linkedObjId = linksToRemove.Select(x => x.LinkedObjectId).ToArray();
                // With bypass, targets load unfiltered; otherwise the secured Read query drops
                // targets the caller cannot read.
                var linkedObjects = bypassPermissions ?
                    await QueryFor<T1>().Where(x => linkedObjId.Contains(x.Id)).ToListAsync() :
                    await SecureQueryFor<T1>(x => linkedObjId.Contains(x.Id), "Read");
                // Runtime type names are compared, so subclasses of T1 count as different types.
                if(linkedObjects.Select(x => x.GetType().Name).Distinct().Count() > 1)
                {
                    throw new KeepException(KeepExceptionMessages.CannotRemoveMultipleLinkedObjects, "Cannot remove multiple Linked objects of differing types");
                }

                if (bypassPermissions != true)
                {
                    var opRightSystemName = obj.GetOpRightSystemName();
                    // Only the permission path treats an empty target set as an error. With
                    // bypass, links are removed even when their targets are missing.
                    if (!linkedObjects.Any())
                    {
                        throw new KeepException(KeepExceptionMessages.ObjectNotFound, $"Unable to find linked {typeof(T1).Name} for relation {relation}");
                    }
                    string linkedOpRightSystemName = linkedObjects.First().GetOpRightSystemName();

                    if (await VerifyOperationRight(folderId, false, "KeepApi", opRightSystemName, $"Read", id) != true)
                    {
                        throw new KeepException(KeepExceptionMessages.PermissionsError, $"Missing Read permission on {opRightSystemName} {id}");
                    }

                    if (!string.IsNullOrEmpty(linkedObjectId) && await VerifyOperationRight(folderId, false, "KeepApi", linkedOpRightSystemName, $"Read", linkedObjectId) != true)
                    {
                        throw new KeepException(KeepExceptionMessages.PermissionsError, $"Missing Read permission on {linkedOpRightSystemName} {linkedObjectId}");
                    }

                    // When linkedObjectId is empty, this check runs without a specific linked id
                    // while every link of the relation is removed.
                    if (await VerifyOperationRight(folderId, false, "KeepApi", linkedOpRightSystemName, $"RemoveLink:{relation}", linkedObjectId) != true)
                    {
                        throw new KeepException(KeepExceptionMessages.PermissionsError, $"Missing RemoveLink:{relation} on {linkedOpRightSystemName} {linkedObjectId}");
                    }
                }

                // The links picked above come from this same array, so Except removes exactly
                // those.
                var objectLinks = obj.ObjectLinks.Except(linksToRemove).ToArray();

                var updateDefinition = Builders<T>.Update.Set(x => x.ObjectLinks, objectLinks);

                // The whole ObjectLinks array is overwritten in one update, matched by id within
                // documents of type T.
                await KeepObjects.OfType<T>().UpdateOneAsync(Builders<T>.Filter.Eq(x => x.Id, id.AsObjectId()), updateDefinition);

                // The in-memory object is updated to match the stored state returned to the
                // caller.
                obj.ObjectLinks = objectLinks;
                return new Tuple<T, IEnumerable<T1>>(obj, linkedObjects);
            }

            // When no link matches, nothing is written and the object comes back with an empty
            // list.
            return new Tuple<T, IEnumerable<T1>>(obj, Enumerable.Empty<T1>());
        }

        /// <summary>
        /// Remove the links to a linked object. This should only be run if deleting the object.
        /// </summary>
        public virtual async Task<long> ClearObjectLinks(ObjectId linkedObjectId)
        {
            // The filter limits the update to documents holding such a link; PullFilter then
            // strips every matching link from each one.
            var filter = Builders<KeepObject>.Filter.ElemMatch(x => x.ObjectLinks, Builders<ObjectLink>.Filter.Eq(l => l.LinkedObjectId, linkedObjectId));
            var updateDefinition = Builders<KeepObject>.Update.PullFilter(x => x.ObjectLinks, l => l.LinkedObjectId == linkedObjectId);
            var result = await KeepObjects.UpdateManyAsync(filter, updateDefinition);

            // ModifiedCount counts changed documents, not removed links.
            return result.ModifiedCount;
        }
    }
}
