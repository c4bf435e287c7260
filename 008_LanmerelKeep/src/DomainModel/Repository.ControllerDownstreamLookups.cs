using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Flurl;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        #region Controllers
        /// <summary>
        /// Returns true when no other controller holds this MAC address; the controller's own
        /// record is excluded so re-saving it unchanged still passes. Comparison is exact string
        /// equality, so case or separator differences count as distinct.
        /// </summary>
        public async Task<bool> IsMacAddressUnique(string controllerId, string macAddress)
        {
            var controllerKey = controllerId.AsObjectId();
            var duplicate = await QueryFor<Controller>()
                .AnyAsync(x => x.MacAddress == macAddress && x.Id != controllerKey);
            return !duplicate;
        }

        /// <summary>
        /// Loads the controller first with a "Read" check; its resolved Id is then used to match
        /// downstream links whose relation is the controller type name.
        /// </summary>
        public async Task<IEnumerable<Downstream>> AllForController(string id)
        {
            var controller = await SingleByIdAsync<Controller>(id, "Read");
            return await SecureQueryFor<Downstream>(x => x.ObjectLinks.Any(link => link.LinkedObjectId == controller.Id && link.Relation == nameof(Controller)), "Read");
        }
        #endregion
    
        #region Downstream
        public async Task<Downstream> FetchDownstreamById(string folderId, string controllerId, string downstreamId)
        {
            // Result is discarded; the call exists for its "Read" check on the controller before
            // the downstream is looked up.
            await SingleByIdAsync<Controller>(controllerId, "Read");

            // The downstream must match folder, controller link and id together, so a valid id
            // under another folder or controller does not match.
            var downstream = await SingleByPredicateAsync<Downstream>(x =>
                x.InFolderId == folderId.AsObjectId() &&
                x.ObjectLinks.Any(link => link.Relation == nameof(Controller) && link.LinkedObjectId == controllerId.AsObjectId()) &&
                x.Id == downstreamId.AsObjectId(), "Read");

            return downstream;
        }

        public async Task UpdateLastUpdatedOn<T>(string id, DateTime lastUpdatedOn) where T : KeepObject, ILastUpdatedOn
        {
            // Fetched with an "Update" check before writing; the filter uses the loaded object's
            // Id.
            var obj = await SingleByIdAsync<T>(id, "Update");
            var update = Builders<T>.Update.Set(x => x.LastUpdatedOn, lastUpdatedOn);
            var filter = Builders<T>.Filter.Eq(x => x.Id, obj.Id);
            await KeepObjects.OfType<T>().UpdateOneAsync(filter, update);
        }
        #endregion

        #region Peripherals
        public async Task<IEnumerable<Peripheral>> AllPeripheralsForController(string id)
        {
            var controller = await SingleByIdAsync<Controller>(id, "Read");
            return await SecureQueryFor<Peripheral>(x => x.ObjectLinks.Any(link => link.Relation == nameof(Controller) && link.LinkedObjectId == controller.Id), "Read");
        }
        #endregion

        #region Dorvevia
#if false // other version (Controllers collection, IsNull), nothing calls it; Repository.AccessControl.cs holds UpdateControllerStatusAsync
        private async Task<bool> UpdateControllerStatusAsync(string id, ControllerStatus status)
        {
            var controller = await SingleByIdAsync<DorveviaController>(id);
            if (controller.IsNull()) return false;
            var update = Builders<Controller>.Update.Set(c => c.Status, status);
            var filter = Builders<Controller>.Filter.Eq(c => c.Id, controller.Id);
            // UpdateManyAsync on an Id filter touches at most one document. ModifiedCount is 0
            // when the status already equals the new value, so false covers both "not found" and
            // "no change".
            var result = await Controllers.UpdateManyAsync(filter, update);
            return result.ModifiedCount > 0;
        }
#endif
        #endregion
    }
}
