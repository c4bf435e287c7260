using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using AutoMapper;
using System.Diagnostics;
using Lanmerel.Keep.AwsClient;
using Serilog;
using MongoDB.Bson.Serialization.Attributes;
using System.Data;
using System.Runtime;

// INCLUDE WHEN COMPILING as .NET Framework project
#if !NetStandard
using Microsoft.CSharp.RuntimeBinder;
#endif

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// The collections within the database.  <see cref="KeepObjects"/> is the main collection used for all data within keep.  <see cref="Events"/> stores all messages coming from controllers
    /// </summary>
    /// <example>
    ///   How to access the keepObjects collection:
    ///   <code>
    ///   foreach (var controller in Repository.KeepObjects.OfType&lt;Controller>())
    ///   {
    ///     Debug.WriteLine($"{controller.CommonName}");
    ///   }
    ///   </code>
    /// 
    /// </example>
    public partial class Repository : IRepository
    {
        #region MOVE INSTANCES

        /// <summary>
        /// Method to move one instance into another instance.  In this method the concept of move is where the target will adopt the source as a child
        /// </summary>
        /// <param name="sourceInstanceKey">The objectid or commonname of the instance being moved into the target instance</param>
        /// <param name="targetInstanceKey">The objectid or commonname of the instance to move the source into</param>
        /// <returns>A tuple with item 1 as the source instance.  Item 2 is the target instance.</returns>
        public async Task<Tuple<Instance, Instance>> MoveInstanceAsync(string sourceInstanceKey, string targetInstanceKey)
        {
            if (sourceInstanceKey == targetInstanceKey)
            {
                throw new KeepException(KeepExceptionMessages.CannotMoveInstanceToItself, $"Cannot move an instance to itself. Source Instance Key and Target Instance Key are the same");
            }
            var instanceType = await GetInstanceTypeAsync(targetInstanceKey);
            if (instanceType != "VarInstance" && instanceType != "EnterpriseInstance")
            {
                throw new KeepException(KeepExceptionMessages.CannotMoveInstanceToNonVarInstance, $"Cannot move instance to a non Var instance.  Target Instance is a {instanceType}");
            }
            var sourceInstance = await SingleByIdAsync<Instance>(sourceInstanceKey, "Update");
            var targetInstance = await SingleByIdAsync<Instance>(targetInstanceKey, "Update");
            if (sourceInstance.ResourceInstanceId != sourceInstance.InstanceScopeId)
            {
                throw new KeepException(KeepExceptionMessages.CannotMoveSharedInstance, "Cannot move the instance because it is a shared instance. Can only move Standard or Enterprise Instances");
            }
            if (targetInstance.Id == sourceInstance.Id || targetInstance.ParentFolderIds.Contains(sourceInstance.Id))
            {
                throw new KeepException(KeepExceptionMessages.CannotMoveInstanceToItself, "Cannot move an instance to itself or into one of its own descendants");
            }
            if (sourceInstance.ParentFolderIds.Contains(targetInstance.Id))
            {
                throw new KeepException(KeepExceptionMessages.CannotMoveInstanceAlreadyInTargetInstance, "Cannot move the instance because it already is a child of the target instance");
            }
            sourceInstance.InFolderId = targetInstance.Id;
            sourceInstance.ParentFolderIds = targetInstance.ParentFolderIds.Concat(new ObjectId[] { targetInstance.Id }).ToArray();
            await KeepObjects.ReplaceOneAsync(x => x.Id == sourceInstance.Id, sourceInstance);
            //send update to all parents
            var updateParentFolderReferences = default(Func<Folder, Task>);
            updateParentFolderReferences = async f =>
            {
                var updateFilter = Builders<KeepObject>.Filter.Eq(x => x.InFolderId, f.Id);
                var updateEventsFilter = Builders<EventMessage>.Filter.Eq(x => x.InFolderId, f.Id);
                var parents = f.ParentFolderIds.Concat(new ObjectId[] { f.Id }).ToArray();
                var pushSet = Builders<EventMessage>.Update.PushEach(x => x.ObjectLinks,
                    KeepObjects.AsQueryable().OfType<Folder>().Where(x => parents.Contains(x.Id)).ToList().Select(x => x.AsObjectLink("ParentFolder")));
                var pullSet = Builders<EventMessage>.Update.PullFilter(x => x.ObjectLinks, Builders<ObjectLink>.Filter.Eq(x => x.Relation, "ParentFolder"));
                await Events.UpdateManyAsync(updateEventsFilter, pullSet);
                await Events.UpdateManyAsync(updateEventsFilter, pushSet);
                await KeepObjects.UpdateManyAsync(updateFilter, Builders<KeepObject>.Update.Set(x => x.ParentFolderIds, parents));
                await Events.UpdateManyAsync(Builders<EventMessage>.Filter.Eq(x => x.InFolderId, f.Id),
                    Builders<EventMessage>.Update.Set(x => x.ParentFolderIds, parents));
                var subFolders = (await KeepObjects.Find(Builders<KeepObject>.Filter.And(updateFilter, Builders<KeepObject>.Filter.AnyEq("_t", "Folder"))).ToListAsync()).OfType<Folder>();
                foreach (var subitem in subFolders)
                {
                    await updateParentFolderReferences(subitem);
                }
            };
            await updateParentFolderReferences(sourceInstance);
            var holidayCalendarDaysFilter = Builders<HolidayDay>.Filter.And(Builders<HolidayDay>.Filter.Eq(x => x.InstanceScopeId, sourceInstance.InstanceScopeId),
                Builders<HolidayDay>.Filter.Eq("_t", "HolidayDay"),
                Builders<HolidayDay>.Filter.Eq(x => x.IsMaster, true),
                Builders<HolidayDay>.Filter.ElemMatch(x => x.ObjectLinks, Builders<ObjectLink>.Filter.Eq(x => x.Relation, "MasterHolidayDay")));
            var setHolidayCalendarDaysNonMasterUpdate = Builders<HolidayDay>.Update.Set(x => x.IsMaster, false).PullFilter(x => x.ObjectLinks, l => l.Relation == "MasterHolidayDay");
            await KeepObjects.OfType<HolidayDay>().UpdateManyAsync(holidayCalendarDaysFilter, setHolidayCalendarDaysNonMasterUpdate);

            if (instanceType == "EnterpriseInstance")
            {
                Log.Debug("Instance is being converted to a shared instance");
                var updateFilter = Builders<KeepObject>.Filter.Eq(x => x.InstanceScopeId, sourceInstance.Id);
                var updateSource = Builders<KeepObject>.Update.Set(x => x.InstanceScopeId, targetInstance.Id)
                    .Set("ObjectLinks.$[elem].LinkedObjectId", targetInstance.Id)
                    .Set("ObjectLinks.$[elem].CommonName", targetInstance.CommonName);
                var arrayFilters = new List<ArrayFilterDefinition>
                {
                    (ArrayFilterDefinition<BsonDocument>)new BsonDocument("elem.Relation", new BsonDocument{ { "$eq", "InstanceScope" } })
                };
                var updateOptions = new UpdateOptions { ArrayFilters = arrayFilters };
                var result = await KeepObjects.UpdateManyAsync(updateFilter, updateSource, updateOptions);
                Log.Debug("Updated {count} objects", result.ModifiedCount);
                await EventObjects.UpdateManyAsync(updateFilter, updateSource, updateOptions);

                var data = await KeepObjects.DeleteManyAsync(Builders<KeepObject>.Filter.And(Builders<KeepObject>.Filter.AnyEq("_t", nameof(License)), Builders<KeepObject>.Filter.Eq(x => x.InFolderId, sourceInstance.Id)));
                Log.Debug("Strippped {count} License Objects from source instance", data.DeletedCount);
            }

            return Tuple.Create(sourceInstance, targetInstance);
        }
        #endregion
        #region COLLECTIONS

        public enum Collections
        {
            KeepObjects,
            Events,
        }
        #endregion
    }
}
