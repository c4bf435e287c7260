/*
 * Status changes follow one pattern: look up the target by id through SingleByIdAsync with an
 * access label ("Update" or "Read"), then issue a single-field $set with UpdateOneAsync on the
 * matching typed subset of KeepObjects, filtered by the loaded object's Id. Each overload reports
 * success as a boolean built from the server's modified count. Local areas for a controller are
 * found by scanning object links for a Controller relation to that controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MongoDB.Bson;
using MongoDB.Driver;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        #region UpdateStatus methods

        public async Task<Boolean> UpdateStatus(String id, PeripheralStatus status)
        {
            var controller = await SingleByIdAsync<DorveviaPeripheral>(id, "Update");

            var update = Builders<DorveviaPeripheral>.Update
                .Set(x => x.Status, status);

            var updateResult = await KeepObjects.OfType<DorveviaPeripheral>()
                .UpdateOneAsync(
                    x => x.Id == controller.Id, update);

            // True needs the write result to expose a modified count of exactly one; writing a
            // status equal to the stored value leaves MongoDB's ModifiedCount at 0, so that case
            // also returns false.
            return updateResult.IsModifiedCountAvailable && updateResult.ModifiedCount == 1;
        }

        public async Task<Boolean> UpdateStatus(String id, ControllerStatus status)
        {
            var controller = await SingleByIdAsync<DorveviaController>(id, "Update");

            var update = Builders<DorveviaController>.Update
                .Set(x => x.Status, status);

            var updateResult = await KeepObjects.OfType<DorveviaController>()
                .UpdateOneAsync(
                    x => x.Id == controller.Id, update);

            return updateResult.IsModifiedCountAvailable && updateResult.ModifiedCount == 1;
        }

        public async Task<Boolean> UpdateStatus(String folderId, String id, String downstreamId, DownstreamStatus status)
        {
            var controller = await SingleByIdAsync<Controller>(id, "Read");

            // A downstream qualifies only if it is in the given folder, has a Controller link to
            // the given id, and has the given downstream id; each string is converted with
            // AsObjectId.
            var downstream = await SingleByPredicateAsync<Downstream>(x =>
                    x.InFolderId == folderId.AsObjectId() &&
                    x.ObjectLinks.Any(link =>
                        link.Relation == "Controller" &&
                        link.LinkedObjectId == id.AsObjectId()) &&
                    x.Id == downstreamId.AsObjectId(),
                "Update");

            var update = Builders<DorveviaDownstream>.Update
                .Set(x => x.Status, status);

            var updateResult = await KeepObjects.OfType<DorveviaDownstream>()
                .UpdateOneAsync(
                    x => x.Id == downstream.Id, update);

            // Same rule as the other overloads: an unchanged status yields false.
            return updateResult.IsModifiedCountAvailable && updateResult.ModifiedCount == 1;
        }

        #endregion

        #region ObjectLinks
        public async Task<IEnumerable<LocalArea>> LocalAreasForController(String id)
        {
            var controller = await SingleByIdAsync<Controller>(id, "Read");


            // Runs through SecureQueryFor under the Read label, matching areas whose links include
            // the Controller relation to the loaded controller's Id.
            return await SecureQueryFor<LocalArea>(x =>
                x.ObjectLinks.Any(link => link.LinkedObjectId == controller.Id && link.Relation == "Controller"), "Read");
        }

        #endregion
    }
}
