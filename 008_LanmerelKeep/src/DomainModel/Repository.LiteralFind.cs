using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MongoDB.Driver;
using System.Collections.Generic;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Driver.Core.Events;
using System.Linq;
using FastMember;
using MongoDB.Bson.Serialization.Options;
using Newtonsoft.Json;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        /// <summary>
        /// Builds a find over KeepObjects or EventObjects, limited to the folder given by folderId
        /// and then to what the caller's rights allow. The query is not run here; the caller gets
        /// an unexecuted IFindFluent.
        /// </summary>
        public async Task<IFindFluent<T, T>> LiteralFindAsync<T>(Collections collectionName, string folderId, bool includeChildFolders, string action, bool bypassPermissions, bool includeRoot, bool includeParents, bool onlyInInstance, bool onlyInScope, FilterDefinition<T> predicate) where T : KeepObject
        {
            var collection = collectionName == Collections.Events ? EventObjects : KeepObjects;

            // The folder supplies the instance and scope ids and the parent list used below, so it
            // must resolve even when permissions are bypassed.
            var folder = await OpenGetByIdAsync<Folder>(folderId.AsObjectId());

            var scopeId = folder.InstanceScopeId;
            var instanceId = folder.ResourceInstanceId;

            // Rights are looked up even when bypassPermissions is true, but they are only read
            // when it is false.
            var rights = await GetRights(folder, action, "KeepApi", includeChildFolders);

            if (!bypassPermissions)
            {
                // An empty rights list fails here, before any filters are built.
                if (rights == null || !rights.Any())
                    throw new KeepException(KeepExceptionMessages.PermissionsError, $@"Missing {action} permission on {typeof(T).Name}");
            }
            
            FilterDefinition<T> perms = null;
            if (!bypassPermissions)
            {
                // Grant rights with no tags and no "AppliesTo" link. Each one matches objects of
                // the granted type (a System of "*" maps to the base "KeepObject" discriminator)
                // that are the right's folder, sit directly in it, or sit anywhere below it.
                var denyGroupFilters = rights.Where(x => x.GrantType == GrantTypes.Grant && x.Tags?.Any() != true && !x.ObjectLinks.Any(l => l.Relation == "AppliesTo")).Any()
                    ? rights.Where(x => x.GrantType == GrantTypes.Grant && x.Tags?.Any() != true && !x.ObjectLinks.Any(l => l.Relation == "AppliesTo")).Select(x => Builders<T>.Filter.And(Builders<T>.Filter.AnyEq("_t", x.System == "*"? "KeepObject" : x.System), Builders<T>.Filter.Or(Builders<T>.Filter.Eq(e => e.Id, x.InFolderId.Value), Builders<T>.Filter.Eq(e => e.InFolderId, x.InFolderId.Value), Builders<T>.Filter.AnyEq(e => e.ParentFolderIds, x.InFolderId.Value)))).ToArray()
                    : null;
                
                // Grant rights that carry tags use the same type and folder test, and the object
                // must also carry every listed tag.
                var assocFilters = rights.Where(x => x.GrantType == GrantTypes.Grant && x.Tags?.Any() == true && !x.ObjectLinks.Any(l => l.Relation == "AppliesTo")).Any()
                    ? rights.Where(x => x.GrantType == GrantTypes.Grant && x.Tags?.Any() == true && !x.ObjectLinks.Any(l => l.Relation == "AppliesTo")).Select(x => Builders<T>.Filter.And(Builders<T>.Filter.AnyEq("_t", x.System == "*"? "KeepObject" : x.System), Builders<T>.Filter.Or(Builders<T>.Filter.Eq(e => e.Id, x.InFolderId.Value), Builders<T>.Filter.Eq(e => e.InFolderId, x.InFolderId.Value), Builders<T>.Filter.AnyEq(e => e.ParentFolderIds, x.InFolderId.Value)), Builders<T>.Filter.All(e => e.Tags, x.Tags))).ToArray()
                    : null;

                // Grant rights with an "AppliesTo" link reach only the linked object ids. They
                // also need the folder in ParentFolderIds, so the folder object itself and its
                // direct items are not matched by this test.
                var targetAssocFilters = rights.Where(x => x.GrantType == GrantTypes.Grant && x.ObjectLinks.Any(l => l.Relation == "AppliesTo")).Any()
                    ? rights.Where(x => x.GrantType == GrantTypes.Grant && x.ObjectLinks.Any(l => l.Relation == "AppliesTo")).Select(x => Builders<T>.Filter.And(Builders<T>.Filter.AnyEq("_t", x.System == "*"? "KeepObject" : x.System), Builders<T>.Filter.Or(Builders<T>.Filter.Eq(e => e.Id, x.InFolderId.Value), Builders<T>.Filter.Eq(e => e.InFolderId, x.InFolderId.Value), Builders<T>.Filter.AnyEq(e => e.ParentFolderIds, x.InFolderId.Value)), Builders<T>.Filter.AnyEq(e => e.ParentFolderIds, x.InFolderId.Value), Builders<T>.Filter.In(i => i.Id, x.ObjectLinks.Where(r => r.Relation == "AppliesTo").Select(r => r.LinkedObjectId)))).ToArray()
                    : null;

                var denyFilters = new List<FilterDefinition<T>>();

                if (denyGroupFilters != null)
                {
                    denyFilters.AddRange(denyGroupFilters);
                }

                if (assocFilters != null)
                {
                    denyFilters.AddRange(assocFilters);
                }

                if (targetAssocFilters != null)
                {
                    denyFilters.AddRange(targetAssocFilters);
                }

                // Rights can exist and still yield no grant, for example when all of them are
                // Deny. Without this check, an Or over an empty list would be built.
                if (!denyFilters.Any())
                    throw new KeepException(KeepExceptionMessages.PermissionsError, $@"Missing {action} permission on {typeof(T).Name}");
                
                // Deny rights are sorted into the same three shapes as grants, so a deny can be as
                // broad or as narrow as a grant.
                var excludeGroupFilters = rights.Where(x => x.GrantType == GrantTypes.Deny && x.Tags?.Any() != true && !x.ObjectLinks.Any(l => l.Relation == "AppliesTo")).Any()
                    ? rights.Where(x => x.GrantType == GrantTypes.Deny && x.Tags?.Any() != true && !x.ObjectLinks.Any(l => l.Relation == "AppliesTo")).Select(x => Builders<T>.Filter.And(Builders<T>.Filter.AnyEq("_t", x.System == "*"? "KeepObject" : x.System), Builders<T>.Filter.Or(Builders<T>.Filter.Eq(e => e.Id, x.InFolderId.Value), Builders<T>.Filter.Eq(e => e.InFolderId, x.InFolderId.Value), Builders<T>.Filter.AnyEq(e => e.ParentFolderIds, x.InFolderId.Value)))).ToArray()
                    : null;

                var excludeassocFilters = rights.Where(x => x.GrantType == GrantTypes.Deny && x.Tags?.Any() == true && !x.ObjectLinks.Any(l => l.Relation == "AppliesTo")).Any()
                    ? rights.Where(x => x.GrantType == GrantTypes.Deny && x.Tags?.Any() == true && !x.ObjectLinks.Any(l => l.Relation == "AppliesTo")).Select(x => Builders<T>.Filter.And(Builders<T>.Filter.AnyEq("_t", x.System == "*"? "KeepObject" : x.System), Builders<T>.Filter.Or(Builders<T>.Filter.Eq(e => e.Id, x.InFolderId.Value), Builders<T>.Filter.Eq(e => e.InFolderId, x.InFolderId.Value), Builders<T>.Filter.AnyEq(e => e.ParentFolderIds, x.InFolderId.Value)), Builders<T>.Filter.All(e => e.Tags, x.Tags))).ToArray()
                    : null;

                var targetExcludeAssocFilters = rights.Where(x => x.GrantType == GrantTypes.Deny && x.ObjectLinks.Any(l => l.Relation == "AppliesTo")).Any()
                    ? rights.Where(x => x.GrantType == GrantTypes.Deny && x.ObjectLinks.Any(l => l.Relation == "AppliesTo")).Select(x => Builders<T>.Filter.And(Builders<T>.Filter.AnyEq("_t", x.System == "*"? "KeepObject" : x.System), Builders<T>.Filter.Or(Builders<T>.Filter.Eq(e => e.Id, x.InFolderId.Value), Builders<T>.Filter.Eq(e => e.InFolderId, x.InFolderId.Value), Builders<T>.Filter.AnyEq(e => e.ParentFolderIds, x.InFolderId.Value)), Builders<T>.Filter.AnyEq(e => e.ParentFolderIds, x.InFolderId.Value), Builders<T>.Filter.In(i => i.Id, x.ObjectLinks.Where(r => r.Relation == "AppliesTo").Select(r => r.LinkedObjectId)))).ToArray()
                    : null;

                var excludeFilters = new List<FilterDefinition<T>>();

                if (excludeGroupFilters != null)
                {
                    excludeFilters.AddRange(excludeGroupFilters);
                }

                if (excludeassocFilters != null)
                {
                    excludeFilters.AddRange(excludeassocFilters);
                }

                if (targetExcludeAssocFilters != null)
                {
                    excludeFilters.AddRange(targetExcludeAssocFilters);
                }

                // Matching any deny removes an object even when a grant also matches it, so deny
                // wins.
                var excludeFilter = excludeFilters.Any() ? Builders<T>.Filter.Not(Builders<T>.Filter.Or(excludeFilters)) : null;

                perms = Builders<T>.Filter.Or(denyFilters);
                if (excludeFilter != null)
                {
                    perms = Builders<T>.Filter.And(perms, Builders<T>.Filter.Not(Builders<T>.Filter.Or(excludeFilters)));
                }
            }

            // The exact discriminator name of T is required, so base-type rights still only return
            // objects whose type is exactly T.
            var classFilter = Builders<T>.Filter.Eq("_t", typeof(T).Name);

            FilterDefinition<T> folderFilter = null;
            // By default only items directly in the folder match. The options below widen this
            // with Or.
            folderFilter = Builders<T>.Filter.Eq(x => x.InFolderId, folderId.AsObjectId());
            if (includeRoot)
            {
                folderFilter = Builders<T>.Filter.Or(
                    folderFilter,
                    Builders<T>.Filter.Eq(x => x.Id, folderId.AsObjectId())
                    );
            }
            if (includeParents)
            {
                folderFilter = Builders<T>.Filter.Or(
                    folderFilter,
                    Builders<T>.Filter.In(x => x.InFolderId, folder.ParentFolderIds.Cast<ObjectId?>())
                    );
            }
            if (includeChildFolders)
            {
                folderFilter = Builders<T>.Filter.Or(
                    folderFilter,
                    Builders<T>.Filter.AnyEq(x => x.ParentFolderIds, folder.Id)
                    );
            }

            // The instance limit only applies to KeepObjects. For events with onlyInInstance set,
            // it falls through to the scope limit only when onlyInScope is also true.
            if (onlyInInstance &&
                collectionName == Collections.KeepObjects)
            {
                folderFilter = Builders<T>.Filter.And(folderFilter, Builders<T>.Filter.Eq(l => l.ResourceInstanceId, instanceId));
            }
            else if (onlyInScope)
            {
                folderFilter = Builders<T>.Filter.And(folderFilter, Builders<T>.Filter.Eq(l => l.InstanceScopeId, scopeId));
            }

            var filters = new List<FilterDefinition<T>>();

            if (!bypassPermissions)
            {
                filters.Add(perms);
            }
            
            filters.Add(classFilter);
            filters.Add(folderFilter);

            if (predicate != null)
            {
                filters.Add(predicate);
            }

            // All parts are combined with And: permissions (unless bypassed), type, folder, and
            // the optional predicate.
            var filter = Builders<T>.Filter.And(filters);

            // OfType narrows the typed view. The discriminator filter above still decides what
            // matches.
            return collection.OfType<T>().Find(filter);
        }

#if false // other version (Entity), nothing calls it
        public async Task<T> FindOneAsync<T>(Expression<Func<T, bool>> predicate, bool throwIfMissing = false) where T : KeepObject
        {
            // A missing object returns null unless throwIfMissing is set, in which case it throws
            // KeepException.
            return await Entity.FindOneAsync(predicate) ?? (throwIfMissing ? throw new KeepException("Object Not Found.") : default(T));
        }
#endif
    }
}
