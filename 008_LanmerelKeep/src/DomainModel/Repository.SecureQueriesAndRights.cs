#region STANDARD NAMESPACE INCLUDES

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;

#endregion

#region CUSTOM NAMESPACE INCLUDES

using Newtonsoft.Json.Linq;
using Serilog;

#endregion

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// The Repository class is responsible for providing raw data
    /// to the Controllers, who focus on serving business requests.
    /// </summary>
    public partial class Repository : IRepository
    {
        #region CRUD OPERATIONS

        /// <summary>
        /// Retrieves a single db object by type:<typeparamref name="T"/> 
        /// with a certain <see cref="ObjectId">Id</see>.
        /// </summary>
        /// <typeparam name="T">Type of KeepObject to find</typeparam>
        /// <param name="id">ObjectId of the KeepObject to find</param>
        /// <returns>Instance of KeepObject</returns>
        public async Task<T> SingleByIdAsync<T>(ObjectId id, string action = CrudOperation.Read)
            where T : KeepObject
        {
            return await SingleByPredicateAsync<T>(x => x.Id == id, action);
        }

        /// <summary>
        /// Retrieves single db object by Type:<typeparamref name="T"/> 
        /// with certain predicate parameter.
        /// 
        /// e.g: <code>(x) => (x.Name == "Larry")</code>
        /// </summary>
        /// <typeparam name="T">Type of KeepObject to find</typeparam>
        /// <param name="predicate">
        /// The Lambda predicate, where x is type T and we 
        /// select elements by comparing properties on x.
        /// </param>
        /// <returns>
        /// A single instance of db object of Type:<typeparamref name="T"/>, 
        /// otherwise <code>default(T)</code>
        /// </returns>
        public async Task<T> SingleByPredicateAsync<T>(
            Expression<Func<T, bool>> predicate,
            string action = null,
            bool throwIfMissing = true)
            where T : KeepObject
        {
            try
            {
                // The "_t" discriminator must equal the type name, so a subclass stored under its
                // own discriminator is not matched when querying its base type.
                var filter = Builders<T>.Filter.And(
                        Builders<T>.Filter.Eq("_t", typeof (T).Name),
                        Builders<T>.Filter.Eq(x => x.IsDeleted, false),
                        predicate);

                var cursor = KeepObjects.OfType<T>().Find(filter);

                // Throws if more than one document matches; that error is rewrapped below as
                // UnexpectedGeneralException rather than ObjectNotFound.
                var result = await cursor.SingleOrDefaultAsync();

                // With throwIfMissing false a missing object returns null instead of throwing.
                if (result == null && throwIfMissing)
                    throw new KeepException(KeepExceptionMessages.ObjectNotFound, $"Unable to find {typeof (T).Name} by predicate");

                return result;
            }
            catch (KeepException) { throw; }
            catch (Exception e)
            {
                throw new KeepException(KeepExceptionMessages.UnexpectedGeneralException, null, e);
            }
        }

        /// <summary>
        /// Retrieves a collection of db objects by Type:<typeparamref name="T"/> 
        /// with certain predicate parameter.
        /// 
        /// e.g: <code>(x) => (x.Name == "Larry")</code>
        /// </summary>
        /// <typeparam name="T">Type of Keep object to find</typeparam>
        /// <param name="predicate">
        /// The Lambda predicate, where x is type T and we 
        /// select elements by comparing properties on x.
        /// </param>
        /// <returns>
        /// An IEnumerable collection of db object of Type:<typeparamref name="T"/>.  
        /// Either populated, or empty.
        /// </returns>
        public async Task<IEnumerable<T>> SecureQuery<T>(
            Expression<Func<T, bool>> predicate, 
            QueryOptions options,
            string action = "List")
            where T : KeepObject
        {
            var instanceId = CurrentInstance?.Id.ToString();

            if (string.IsNullOrEmpty(instanceId) && typeof(T) != typeof(Instance))
                throw new KeepException(KeepExceptionMessages.MissingCurrentInstance, "Unable to execute SecureQuery without Current Instance Set");
            
            if (string.IsNullOrEmpty(instanceId))
            {
                // With no current instance (only allowed when T is Instance), the single root
                // object, the one with no InFolderId, is used as the scope; SingleAsync throws if
                // there is none or more than one.
                var inFolderId = (await KeepObjects.Find(x => x.InFolderId == null).SingleAsync()).Id;

                instanceId = inFolderId.ToString();
            }

            // SecureQuery always scopes results to the current tenant's instance, or the root when
            // listing instances.
            var result = await GetInFolderAsync<T>(Repository.Collections.KeepObjects,
                                                    instanceId,
                                                    true, true, false, 
                                                    false, true, predicate, action, false);

            return await result.ToListAsync();
        }

        #endregion

        #region SECURITY

        /// <summary>
        /// Gets the rights for an action taken by an application
        /// on an object or folder.
        /// </summary>
        public async Task<List<OperationRight>> GetRights(Folder folder, String action, String appKey, Boolean includeChildren)
        {
            Log.Verbose("Getting rights at Folder {commonName} : {id}, ParentFolderIds: {@parentFolderIds}",folder.CommonName,folder.Id.ToString(),folder.ParentFolderIds.Select(x=>x.ToString()));

            // Rejected because "*" in a stored right means every action; a request for "*" would
            // only match rights that literally list the wildcard.
            if (action == "*")
            {
                throw new ArgumentOutOfRangeException(nameof(action), "GetRights for action cannot use wildcard");
            }

            // The folder itself plus every ancestor; rights and apps defined anywhere up the chain
            // apply here.
            var folderIds = new[] {folder.Id}.Union(folder.ParentFolderIds).ToArray();

            var apps = await KeepObjects.OfType<App>().Find(
                Builders<App>.Filter.And(
                        Builders<App>.Filter.Eq("_t", "App"),
                        Builders<App>.Filter.In(x => x.InFolderId, folderIds.Cast<ObjectId?>()),
                        Builders<App>.Filter.Eq(x => x.ApiKey, appKey)
                    )).ToListAsync();

            // An app key may be registered at several levels; the one with the most parent folders
            // sits deepest, so the closest registration wins.
            var app = apps.OrderByDescending(x => x.ParentFolderIds.Length).FirstOrDefault();

            if (app == null)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, $"Unable to find application by key {appKey}");
            }

            var actionValue = action.ToString();
            var actionFilter = new List<FilterDefinition<OperationRight>>
            {
                Builders<OperationRight>.Filter.AnyEq(x => x.Actions,
                    "*"),
                Builders<OperationRight>.Filter.AnyEq(x => x.Actions,
                    actionValue)
            };

            // Links have action [Add|Remove]Link:[*|relation]
            if (action.StartsWith("AddLink") || action.StartsWith("RemoveLink"))
            {
                var actionBits = action.Split(':');

                if (actionBits.Length != 2)
                {
                    throw new KeepException(KeepExceptionMessages.PermissionsError, "Malformed action request.  Should be [Add|Remove]Link:[*|relation]");
                }

                // A right granted for "AddLink:*" or "RemoveLink:*" covers any relation, so for
                // "AddLink:owner" the accepted actions are "*", "AddLink:owner" and "AddLink:*".
                actionFilter.Add(Builders<OperationRight>.Filter.AnyEq(x => x.Actions, $"{actionBits[0]}:*"));
            }

            // A right applies only when it is enabled and not deleted, linked to this app, names the
            // action (or a wildcard), and is linked to at least one of the current user's groups.
            FilterDefinition<OperationRight> filter = Builders<OperationRight>.Filter.And(
                Builders<OperationRight>.Filter.Eq("_t", "OperationRight"),
                Builders<OperationRight>.Filter.Eq(x=>x.Enabled,true),
                Builders<OperationRight>.Filter.Eq(x=>x.IsDeleted,false),
                Builders<OperationRight>.Filter.ElemMatch(r=>r.ObjectLinks, l => l.Relation == "Application" && l.LinkedObjectId == app.Id),
                Builders<OperationRight>.Filter.Or(actionFilter),
                Builders<OperationRight>.Filter.ElemMatch(r => r.ObjectLinks, l => l.Relation == "Credential" && CurrentUserGroupIds.Contains(l.LinkedObjectId))
            );

            var folderFilter = Builders<OperationRight>.Filter.In("InFolderId", folderIds);

            if (includeChildren)
            {
                // Also takes rights stored in any descendant folder, found by this folder
                // appearing in their ParentFolderIds.
                folderFilter = Builders<OperationRight>.Filter.Or(folderFilter, Builders<OperationRight>.Filter.AnyEq(x=>x.ParentFolderIds,folder.Id));
            }

            filter = Builders<OperationRight>.Filter.And(filter, folderFilter);
   
            // Rendering the query only for logging; it does not run it.
            Log.Verbose("Rights Filter: {filter}",KeepObjects.OfType<OperationRight>().Find(filter).ToString());

            var rights = KeepObjects.OfType<OperationRight>().Find(filter).ToList();
              
            return rights;
        }

        #endregion
    }
}
