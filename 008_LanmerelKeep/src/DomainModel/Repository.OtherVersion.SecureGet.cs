namespace Lanmerel.Keep.DomainModel
{
    using MongoDB.Bson;
    using MongoDB.Driver;
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    /// <summary>
    ///     Repository to hold MongoDB context.
    /// </summary>
    public partial class Repository : IRepository
    {
        /// <summary>
        ///     Get documents from collection and include permissions for the caller. The documents will be tested
        ///     against the caller's allow and deny rights in the requested folder scope.
        /// </summary>
        /// <typeparam name="T">Type of the KeepObject returned from the Repository.</typeparam>
        /// <param name="collectionName">The name of a KeepObject collection in mongodb.</param>
        /// <param name="folderId">The folder ID to use as a starting folder</param>
        /// <param name="includeChildFolders">Whether or not to include child folders in the query.</param>
        /// <param name="action">The requested grant type the user requires on this entity.</param>
        /// <param name="bypassPermissions">Whether or not to bypass permissions completely.</param>
        /// <param name="includeRoot">Whether or not to include root objects in the query.</param>
        /// <param name="includeParents">Whether or not to include object from parent folders in the query.</param>
        /// <param name="onlyInInstance">Whether or not to only return entities that have an InstanceId property.</param>
        /// <param name="onlyInScope">Whether or not to only return entities that have an InstanceId property that matches the session's InstanceId.</param>
        /// <param name="predicate">Filter definition (query) for the document to return.</param>
        /// <returns>
        ///     A MongoDB fluent cursor of the requested type, filtered by the caller's operation rights.
        /// </returns>
#if false // other version (Collections.Folders/OperationRights, FolderNotFoundException, tokenUser), nothing calls it
        public async Task<IFindFluent<T, T>> Get<T>(
			Collections collectionName,
			string folderId,
			bool includeChildFolders,
            string action,
            bool bypassPermissions = false,
            bool includeRoot = false,
            bool includeParents = false,
            bool onlyInInstance = false, 
            bool onlyInScope = false, 
            FilterDefinition<T> predicate = null) 
            where T : KeepObject
        {
            var collection = this.Collection<KeepObject>(collectionName);

            Folder folder = null;
            if (!bypassPermissions)
            {
                folder = await this.Get<Folder>(Collections.Folders, folderId, bypassPermissions);
                if (folder == null)
                {
                    throw new FolderNotFoundException();
                }
            }

            ObjectId folderObjectId;
            if (!ObjectId.TryParse(folderId, out folderObjectId))
            {
                throw new FolderNotFoundException();
            }

            ObjectId instanceId;
            if (!ObjectId.TryParse(this.tokenUser.InstanceId, out instanceId))
            {
                throw new FolderNotFoundException();
            }

            List<OperationRight> rights = null;
            if (!bypassPermissions)
            {
                // Only rights that name the requested action, or every action ("*"), apply.
                rights = await this.Find<OperationRight>(Collections.OperationRights, x => (x.UserIdentification.Equals("*") || x.UserIdentification.Equals(this.token.UserIdentification)) && (x.Actions.Contains("*") || x.Actions.Contains(action)));
            }

            var filter = Builders<T>.Filter.Empty;

            var builder = Builders<T>.Filter;

            if (predicate != null)
            {
                filter = builder.And(predicate);
            }

            if (onlyInInstance)
            {
                filter = builder.And(
                             filter,
                             builder.Exists("InstanceId"));
            }

            if (onlyInScope)
            {
                filter = builder.And(
                    filter,
                    builder.Eq("InstanceId", instanceId));
            }

            var systemFilter = builder.AnyEq<string>(
                "_t",
			    collectionName == Collections.AllObjects ? "KeepObject" : collectionName.ToString());

            FilterDefinition<T> childFilter = null;
            if (includeChildFolders)
            {
                childFilter = builder.Or(
                        builder.Eq(e => e.Id, folderObjectId),
                        builder.Eq(e => e.InFolderId, folderObjectId),
                        builder.AnyEq(e => e.ParentFolderIds, folderObjectId));
            }

            FilterDefinition<T> folderRooted = null;
            if (!includeChildFolders && !includeParents)
            {
                folderRooted = builder.Eq(e => e.InFolderId, folderObjectId);
            }

            if (includeParents)
            {
                folderRooted = folderObjectId == KeepObject.ApplicationRootObjectId
                    ? builder.Or(
                        builder.Eq(e => e.Id, folderObjectId),
                        builder.AnyEq(e => e.ParentFolderIds, folderObjectId),
                        builder.Eq(e => e.InFolderId, folderObjectId))
                    : builder.Or(
                        builder.Eq(e => e.Id, folderObjectId),
                        builder.AnyEq(e => e.ParentFolderIds, folderObjectId));
            }

            var scopeFilter = builder.And(filter, systemFilter, childFilter ?? folderRooted);

            if (bypassPermissions)
            {
                return collection.OfType<T>().Find(scopeFilter);
            }

            // allow rights without tags or linked objects cover the whole folder
            var allowFilters = rights
                .Where(x => x.GrantType == GrantTypes.Allow && !(x.Tags?.Any() ?? false) && !x.ObjectLinks.Any(l => l.Relation == "AppliesTo"))
                .Select(x => Builders<T>.Filter.And(
                    Builders<T>.Filter.AnyEq<string>("_t", x.System == "*" ? "KeepObject" : x.System),
                    Builders<T>.Filter.Or(
                        Builders<T>.Filter.Eq(e => e.Id, x.InFolderId.Value),
                        Builders<T>.Filter.Eq(e => e.InFolderId, x.InFolderId.Value),
                        Builders<T>.Filter.AnyEq(e => e.ParentFolderIds, x.InFolderId.Value))))
                .Concat(rights
                    .Where(x => x.GrantType == GrantTypes.Allow && (x.Tags?.Any() ?? false) && !x.ObjectLinks.Any(l => l.Relation == "AppliesTo"))
                    .Select(x => Builders<T>.Filter.And(
                        Builders<T>.Filter.AnyEq<string>("_t", x.System == "*" ? "KeepObject" : x.System),
                        Builders<T>.Filter.Or(
                            Builders<T>.Filter.Eq(e => e.Id, x.InFolderId.Value),
                            Builders<T>.Filter.Eq(e => e.InFolderId, x.InFolderId.Value),
                            Builders<T>.Filter.AnyEq(e => e.ParentFolderIds, x.InFolderId.Value)),
                        Builders<T>.Filter.All(e => e.Tags, x.Tags))))
                .Concat(rights
                    .Where(x => x.GrantType == GrantTypes.Allow && x.ObjectLinks.Any(l => l.Relation == "AppliesTo"))
                    .Select(x => Builders<T>.Filter.And(
                        Builders<T>.Filter.AnyEq<string>("_t", x.System == "*" ? "KeepObject" : x.System),
                        Builders<T>.Filter.Or(
                            Builders<T>.Filter.Eq(e => e.Id, x.InFolderId.Value),
                            Builders<T>.Filter.Eq(e => e.InFolderId, x.InFolderId.Value),
                            Builders<T>.Filter.AnyEq(e => e.ParentFolderIds, x.InFolderId.Value)),
                        Builders<T>.Filter.AnyEq(e => e.ParentFolderIds, x.InFolderId.Value),
                        Builders<T>.Filter.In(i => i.Id, x.ObjectLinks.Where(r => r.Relation == "AppliesTo").Select(r => r.LinkedObjectId)))))
                .ToList();

            // deny rights are built the same way and excluded from the result
            var denyFilters = rights
                .Where(x => x.GrantType == GrantTypes.Deny && !(x.Tags?.Any() ?? false) && !x.ObjectLinks.Any(l => l.Relation == "AppliesTo"))
                .Select(x => Builders<T>.Filter.And(
                    Builders<T>.Filter.AnyEq<string>("_t", x.System == "*" ? "KeepObject" : x.System),
                    Builders<T>.Filter.Or(
                        Builders<T>.Filter.Eq(e => e.Id, x.InFolderId.Value),
                        Builders<T>.Filter.Eq(e => e.InFolderId, x.InFolderId.Value),
                        Builders<T>.Filter.AnyEq(e => e.ParentFolderIds, x.InFolderId.Value))))
                .Concat(rights
                    .Where(x => x.GrantType == GrantTypes.Deny && (x.Tags?.Any() ?? false) && !x.ObjectLinks.Any(l => l.Relation == "AppliesTo"))
                    .Select(x => Builders<T>.Filter.And(
                        Builders<T>.Filter.AnyEq<string>("_t", x.System == "*" ? "KeepObject" : x.System),
                        Builders<T>.Filter.Or(
                            Builders<T>.Filter.Eq(e => e.Id, x.InFolderId.Value),
                            Builders<T>.Filter.Eq(e => e.InFolderId, x.InFolderId.Value),
                            Builders<T>.Filter.AnyEq(e => e.ParentFolderIds, x.InFolderId.Value)),
                        Builders<T>.Filter.All(e => e.Tags, x.Tags))))
                .Concat(rights
                    .Where(x => x.GrantType == GrantTypes.Deny && x.ObjectLinks.Any(l => l.Relation == "AppliesTo"))
                    .Select(x => Builders<T>.Filter.And(
                        Builders<T>.Filter.AnyEq<string>("_t", x.System == "*" ? "KeepObject" : x.System),
                        Builders<T>.Filter.Or(
                            Builders<T>.Filter.Eq(e => e.Id, x.InFolderId.Value),
                            Builders<T>.Filter.Eq(e => e.InFolderId, x.InFolderId.Value),
                            Builders<T>.Filter.AnyEq(e => e.ParentFolderIds, x.InFolderId.Value)),
                        Builders<T>.Filter.AnyEq(e => e.ParentFolderIds, x.InFolderId.Value),
                        Builders<T>.Filter.In(i => i.Id, x.ObjectLinks.Where(r => r.Relation == "AppliesTo").Select(r => r.LinkedObjectId)))))
                .ToList();

            var permissionFilter = builder.And(
                scopeFilter,
                allowFilters.Count > 0 ? builder.Or(allowFilters) : builder.In(e => e.Id, Enumerable.Empty<ObjectId>()));

            if (denyFilters.Count > 0)
            {
                permissionFilter = builder.And(permissionFilter, builder.Not(builder.Or(denyFilters)));
            }

            switch (action)
            {
                case "Create":
                    return collection.OfType<T>().Find(permissionFilter);

                case "Delete":
                    return collection.OfType<T>().Find(permissionFilter);

                case "Write":
                    return collection.OfType<T>().Find(permissionFilter);

                case "Read":
                    return collection.OfType<T>().Find(permissionFilter);

                default:
                    return collection.OfType<T>().Find(permissionFilter);
            }
        }
#endif
    }
}
