/*
 * Adds to the partial Repository a lookup of service container modules by product within a folder,
 * plus setters for the Status field of five Bosch object kinds. Each setter loads its target
 * through SingleByIdAsync with the "Update" string. It then sends a single-field set to the
 * KeepObjects collection, filtered to that subtype. It reports true only when the server counts
 * exactly one modified document.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using Lanmerel.Keep.DomainModel;
using System.Net.Sockets;
using MongoDB.Driver.Linq;
using MongoDB.Bson.Serialization.Attributes;
using System.Collections;
using MongoDB.Bson.Serialization;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        #region Generic methods

        #region Get Secure
        public async Task<IEnumerable<ServiceContainerModule>> GetProductContainers(
            string productName,
            string folderId)
        {
            // The folder is loaded first so that its Id and ParentFolderIds can be used in the
            // container filter below.
            var inInstance = await SingleByIdAsync<Folder>(folderId, "Read");
            // A container matches when its InFolderId equals the folder itself or any id in the
            // folder's ParentFolderIds; the Cast to ObjectId? lets the nullable InFolderId be
            // tested with Contains.
            return await SecureQueryFor<ServiceContainerModule>(x =>
                x.ProductName == productName
                && (x.InFolderId == inInstance.Id || inInstance.ParentFolderIds.Cast<ObjectId?>().Contains(x.InFolderId)), "Read");
        }

        #endregion

        #region Update
        public async Task<bool> UpdateBoschAreaStatusBySerialAddress(string id, AreaStatus status)
        {
            // Despite the method name, the lookup is by document id, and the update filter then
            // uses the loaded item's Id.
            var item = await SingleByIdAsync<BoschArea>(id, "Update");

            // Only Status is written; every other field of the stored document stays as it is.
            var updateDefinition = Builders<BoschArea>.Update.Set(x => x.Status, status);

            var updateResult = await KeepObjects
                .OfType<BoschArea>()
                .UpdateOneAsync(x => x.Id == item.Id,
                    updateDefinition);

            // If the stored Status already equals the new value, the document matches but zero are
            // modified, so this returns false; an unacknowledged write also returns false because
            // no modified count is available.
            return updateResult.IsModifiedCountAvailable && updateResult.ModifiedCount == 1;
        }

        public async Task<bool> UpdateBoschDoorStatusBySerialAddress(string id, BoschDoorStatus status)
        {
            // Same load, set and count pattern as the area update, applied to BoschDoor.
            var item = await SingleByIdAsync<BoschDoor>(id, "Update");

            var updateDefinition = Builders<BoschDoor>.Update.Set(x => x.Status, status);

            var updateResult = await KeepObjects
                .OfType<BoschDoor>()
                .UpdateOneAsync(x => x.Id == item.Id,
                    updateDefinition);

            return updateResult.IsModifiedCountAvailable && updateResult.ModifiedCount == 1;
        }

        public async Task<bool> UpdateBoschOutputStatusBySerialAddress(string id, BoschOutputStatus status)
        {
            var item = await SingleByIdAsync<BoschOutput>(id, "Update");

            var updateDefinition = Builders<BoschOutput>.Update.Set(x => x.Status, status);

            var updateResult = await KeepObjects
                .OfType<BoschOutput>()
                .UpdateOneAsync(x => x.Id == item.Id,
                    updateDefinition);

            return updateResult.IsModifiedCountAvailable && updateResult.ModifiedCount == 1;
        }

        public async Task<bool> UpdateBoschPanelStatusBySerialAddress(string id, PanelStatus status)
        {
            var item = await SingleByIdAsync<BoschPanel>(id, "Update");

            var updateDefinition = Builders<BoschPanel>.Update.Set(x => x.Status, status);

            var updateResult = await KeepObjects
                .OfType<BoschPanel>()
                .UpdateOneAsync(x => x.Id == item.Id,
                    updateDefinition);

            return updateResult.IsModifiedCountAvailable && updateResult.ModifiedCount == 1;
        }

        public async Task<bool> UpdateBoschPointStatusBySerialAddress(string id, PointStatus status)
        {
            var item = await SingleByIdAsync<BoschPoint>(id, "Update");

            var updateDefinition = Builders<BoschPoint>.Update.Set(x => x.Status, status);

            var updateResult = await KeepObjects
                .OfType<BoschPoint>()
                .UpdateOneAsync(x => x.Id == item.Id,
                    updateDefinition);

            // The same one-modified rule applies here, so re-sending an unchanged point status
            // returns false.
            return updateResult.IsModifiedCountAvailable && updateResult.ModifiedCount == 1;
        }
        #endregion

    #endregion

    }
}
