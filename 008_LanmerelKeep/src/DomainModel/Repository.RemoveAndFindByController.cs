/*
 * Soft-deletes keep objects in a folder and looks objects up by the controller they are linked to.
 * Removal first sets the deleted flag through SetDeletedFlagAsync, then calls
 * RemoveAllLinkedObjectAsync with the object's id, then cleans dependent data. Controller lookups
 * load the controller with "Read" permission, then match objects whose ObjectLinks hold a
 * "Controller" relation to its id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MongoDB.Bson;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Driver;
using Nito.AsyncEx.Synchronous;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        #region Remove/SetDeletedFlag

        public async Task<DorveviaPeripheral> RemoveIgnoreDeletedAsync(string folderId, string id, bool obliterate)
        {
            var peripheral = await SetDeletedFlagAsync<DorveviaPeripheral>(folderId, id, true);

            await RemoveAllLinkedObjectAsync(peripheral.Id);

            // Only readers are cleaned out of access levels; other peripherals stop after flagging
            // and link removal.
            if (peripheral is DorveviaReader)
            {
                var update =
                    Builders<AccessLevel>.Update.PullFilter(
                        x => x.AccessLevelEntries,
                        l => l.ReaderId == peripheral.Id).PullFilter(
                        x => x.ElevatorAccessLevelEntries,
                        l => l.ReaderId == peripheral.Id);
                // The filter limits the update to access levels holding an entry for this reader
                // in either list, and the two PullFilter calls remove every such entry from both
                // arrays in one update.
                var filter =
                    Builders<AccessLevel>.Filter.Or(
                        Builders<AccessLevel>.Filter.ElemMatch(
                            x => x.AccessLevelEntries,
                            Builders<AccessLevelEntry>.Filter.Eq(l => l.ReaderId, peripheral.Id)),
                        Builders<AccessLevel>.Filter.ElemMatch(
                            x => x.ElevatorAccessLevelEntries,
                            Builders<AccessLevelElevatorEntry>.Filter.Eq(l => l.ReaderId, peripheral.Id)));

                await
                    Database.GetCollection<AccessLevel>(KeepObjectsCollectionName).UpdateManyAsync(filter, update);
            }

            return peripheral;
        }

        public async Task<T> RemoveIgnoreDeletedAsync<T>(string folderId, string id, bool obliterate)
            where T : KeepObject
        {
            var result = await SetDeletedFlagAsync<T>(folderId, id, true);

            await RemoveAllLinkedObjectAsync(result.Id);

            // With obliterate set, the flagged document is also deleted from KeepObjects;
            // otherwise it stays with its deleted flag set.
            if (obliterate)
                await KeepObjects.DeleteOneAsync(x => x.Id == result.Id);

            return result;
        }

        #endregion

        #region FindA

        public async Task<IEnumerable<T>> AllByControllerIdAsync<T>(string controllerId) where T : KeepObject
        {
            // The controller is loaded with "Read" before any linked objects are queried.
            var controller = await SingleByIdAsync<Controller>(controllerId, "Read");

            return
                await
                    SecureQueryFor<T>(
                        x => x.ObjectLinks.Any(
                            link =>
                                link.LinkedObjectId == controller.Id &&
                                link.Relation == "Controller"), "Read");
        }

        public async Task<T> SingleByControllerIdAsync<T>(string controllerId, string id) where T : KeepObject
        {
            var controller = await SingleByIdAsync<Controller>(controllerId, "Read");

            // Both the controller link and the converted id must match for an object to be
            // returned.
            return
                await
                    SingleByPredicateAsync<T>(
                        x => x.ObjectLinks.Any(
                                 link =>
                                     link.LinkedObjectId == controller.Id &&
                                     link.Relation == "Controller")
                             && x.Id == id.AsObjectId(), "Read");
        }

        #endregion
    }
}
