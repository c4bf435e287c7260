/*
 * Creates and updates links between stored objects and deletes objects, working against a MongoDB
 * collection. CreateLinkAsync loads both objects with or without permission checks, removes any
 * conflicting entry from the source object's ObjectLinks, then adds the new link.
 * UpdateLinkMetaDataAsync changes the metadata of one existing link. DeleteObjectAsync removes one
 * object and runs its after-delete hook. Each database write is filtered by the source object's
 * Id, and the same change is made to the loaded copy so later checks in the call see the current
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading.Tasks;
using AutoMapper;
using FastMember;
using Flurl;
using Flurl.Http;
using Microsoft.Owin.Security.OAuth;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using Newtonsoft.Json;
using Serilog;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        /// <summary>
        /// Returns the source object after linking, the linked object, and a copy of the source
        /// taken before any link was removed or added.
        /// </summary>
        public async Task<Tuple<T, T1, T>> CreateLinkAsync<T, T1>(string relation, string linkedObjectId, string folderId = null, bool bypassPermissions = false, string id = null, bool isOneToOneRelation = false, BsonDocument metaData = null)
            where T : KeepObject, new()
            where T1 : KeepObject, new()
        {
            if (String.IsNullOrEmpty(linkedObjectId))
            {
                throw new KeepException(KeepExceptionMessages.ArgumentNotAnObjectId, "Missing linkedObjectId");
            }
            // This relation is refused for every caller, even when bypassPermissions is true.
            if (relation == "MasterHolidayDay")
            {
                throw new KeepException(KeepExceptionMessages.InvalidOperation, "Direct management of linked HolidayDays is not permitted.");
            }
            var folderIdValue = folderId?.AsObjectId();
            T _self;
            T1 _linked;
            if (bypassPermissions)
            {
                // The bypass path loads both objects without a permission verb, and only this path
                // uses folderIdValue.
                _self = await OpenGetByIdAsync<T>(id.AsObjectId(), folderIdValue, true);
            }
            else
            {
                _self = await SingleByIdAsync<T>(id, "Read");
            }
            // A missing source object raises ObjectNotFound naming its type and id.
            if (_self == null) throw new KeepException(KeepExceptionMessages.ObjectNotFound, String.Format("Unable to find {0} with id {1}", typeof(T).Name, id));
            if (bypassPermissions)
            {
                _linked = await OpenGetByIdAsync<T1>(linkedObjectId.AsObjectId(), null, true);
            }
            else
            {
                _linked = await SingleByIdAsync<T1>(linkedObjectId, "Read");
            }
            // The union drops duplicate tags and treats missing tag lists as empty. The merged
            // tags are only used by the permission check below.
            var tags = (_self.Tags ?? Enumerable.Empty<string>()).Union(_linked.Tags ?? Enumerable.Empty<string>()).ToArray();
            string verbSelf = null;
            if (!bypassPermissions)
            {
                var verbSelfSystemName = _self.GetOpRightSystemName();
                verbSelf = _linked.GetOpRightSystemName();
                // The right checked is built from the relation, so linking with relation "Owner"
                // needs "AddLink:Owner" on the source object's system name.
                var verbCheck = await VerifyOperationRight(folderId, false, "KeepApi", verbSelfSystemName, $"AddLink:{relation}", id, tags);
                if (verbCheck != true)
                {
                    throw new KeepException(KeepExceptionMessages.PermissionsError, $"User {this.CurrentUser.Username} ({this.CurrentUser.Id.ToString()}) Missing AddLink:{relation} on {verbSelfSystemName} {id}");
                }
                verbSelf = null;
            }
            
            // The source is copied by a BSON round trip before the link list changes, so the third
            // tuple item keeps the earlier links.
            var result = BsonSerializer.Deserialize<T>(_self.ToBsonDocument());

            // In a one-to-one relation, a link with the same relation is pulled whatever its
            // target. SingleOrDefault throws if more than one such link exists.
            if (isOneToOneRelation)
            {
                var existingAdd = _self.ObjectLinks.SingleOrDefault(x => x.Relation == relation);
                if (existingAdd != null)
                {
                    var updateDefinitionRemove = Builders<T>.Update.Pull(x => x.ObjectLinks, existingAdd);
                    await KeepObjects.OfType<T>().UpdateOneAsync(Builders<T>.Filter.Eq(x => x.Id, id.AsObjectId()), updateDefinitionRemove);
                    _self.ObjectLinks.Remove(existingAdd);
                }
                existingAdd = null;
            }
            else
            {
                // Otherwise only a link with the same target and relation is pulled, so the add
                // below replaces it with a fresh common name and metadata.
                if (_self.ObjectLinks.Any(x => (x.LinkedObjectId == linkedObjectId.AsObjectId()) && (x.Relation == relation)))
                {
                    var existingPull = _self.ObjectLinks.SingleOrDefault(x => (x.LinkedObjectId == linkedObjectId.AsObjectId()) && (x.Relation == relation));
                    if (existingPull != null)
                    {
                        var updateDefinitionRemove = Builders<T>.Update.Pull(x => x.ObjectLinks, existingPull);
                        await KeepObjects.OfType<T>().UpdateOneAsync(Builders<T>.Filter.Eq(x => x.Id, id.AsObjectId()), updateDefinitionRemove);
                        _self.ObjectLinks.Remove(existingPull);
                    }
                    existingPull = null;
                }

            }

            // The removals above leave no link with this target and relation, so this branch adds
            // the new link.
            if (!_self.ObjectLinks.Any(x => (x.LinkedObjectId == linkedObjectId.AsObjectId()) && (x.Relation == relation)))
            {
                var newObjectLink = new ObjectLink
                {
                    CommonName = _linked.CommonName,
                    LinkedObjectId = _linked.Id,
                    Relation = relation,
                    Metadata = metaData,
                };
                // The database gets AddToSet and the loaded copy gets the same link, keeping the
                // returned object in step with the stored one.
                var updateDefinition = Builders<T>.Update.AddToSet(x => x.ObjectLinks, newObjectLink);
                await KeepObjects.OfType<T>().UpdateOneAsync(Builders<T>.Filter.Eq(x => x.Id, id.AsObjectId()), updateDefinition);
                _self.ObjectLinks.Add(newObjectLink);
            }
            
            return Tuple.Create<T, T1, T>(_self, _linked, result);
        }
        /// <summary>
        /// The AddLink right is checked before either object is loaded, using a new T for the
        /// system name and no tags.
        /// </summary>
        public async Task<Tuple<T, T1>> UpdateLinkMetaDataAsync<T, T1>(string relation, string linkedObjectId, string folderId = null, bool bypassPermissions = false, string id = null, object metaData = null)
            where T : KeepObject, new()
            where T1 : KeepObject, new()
        {
            var verbSelfSystemName = new T().GetOpRightSystemName();
            new T1().GetOpRightSystemName();
            var verbCheck = await VerifyOperationRight(folderId, false, "KeepApi", verbSelfSystemName, $"AddLink:{relation}", id, null);
            if (verbCheck != true)
            {
                throw new KeepException(KeepExceptionMessages.PermissionsError, $"Missing AddLink:{relation} on {verbSelfSystemName} {id}");
            }

            // The source needs the Update verb and the linked object only Read.
            var _self = await SingleByIdAsync<T>(id, "Update");
            var _linked = await SingleByIdAsync<T1>(linkedObjectId, "Read");
            // SingleOrDefault throws if two links share this target and relation.
            var targetObjectLink = _self.ObjectLinks.SingleOrDefault(l => l.LinkedObjectId == linkedObjectId.AsObjectId() && l.Relation == relation);
            if (targetObjectLink == null)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, $"Unable to find {linkedObjectId} in set of ObjectLinks by Relation {relation}");
            }
            targetObjectLink.Metadata = metaData.ToBsonDocument();

            // The whole ObjectLinks list, including the edited entry, is written back in one Set.
            var updateDefinition = Builders<T>.Update.Set(x => x.ObjectLinks, _self.ObjectLinks);
            await KeepObjects.OfType<T>().UpdateOneAsync(Builders<T>.Filter.Eq(x => x.Id, _self.Id), updateDefinition);

            return new Tuple<T, T1>(_self, _linked);
        }

        /// <summary>
        /// Loads the object with the Delete verb and deletes it by Id. AfterDelete runs only when
        /// the object implements IVerifyInstance and exactly one document was removed. The loaded
        /// object is returned either way.
        /// </summary>
        public async Task<T> DeleteObjectAsync<T>(string id) where T : KeepObject
        {
            var item = await SingleByIdAsync<T>(id, "Delete");
            var result = await Database.GetCollection<T>(KeepObjectsCollectionName).DeleteOneAsync(x => x.Id == item.Id);

            var afterDelete = item as IVerifyInstance;
            if (afterDelete != null && result.DeletedCount == 1)
            {
                await afterDelete.AfterDelete(this);
            }
            return item;
        }
    }
}
