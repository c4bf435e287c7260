using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Status, ping and service container members of IRepository on the stored objects' own
    /// Status, LastPing and sync fields.
    /// </summary>
    public partial class Repository : IRepository
    {
        /// <summary>
        /// The repository of a service container's user, found by the container's MAC address
        /// (Repository.ServiceContainerAccount.cs GetRepositoryForMacAddressAsync).
        /// </summary>
        public static Task<IRepository> GetRepositoryForServiceContainerAsync(string macAddress) =>
            GetRepositoryForMacAddressAsync(macAddress);

        public async Task<IEnumerable<ServiceContainerModule>> GetSeviceContainerModulesAsync(string folderId, string productName)
        {
            var folder = folderId.AsObjectId();
            return await KeepObjects.OfType<ServiceContainerModule>().Find(
                Builders<ServiceContainerModule>.Filter.And(
                    Builders<ServiceContainerModule>.Filter.Or(
                        Builders<ServiceContainerModule>.Filter.Eq(x => x.InFolderId, folder),
                        Builders<ServiceContainerModule>.Filter.AnyEq(x => x.ParentFolderIds, folder)),
                    Builders<ServiceContainerModule>.Filter.Eq(x => x.ProductName, productName),
                    Builders<ServiceContainerModule>.Filter.Eq(x => x.IsDeleted, false))).ToListAsync();
        }

        public Task<bool> UpdateBoschAreaStatusAsync(string folderId, string id, AreaStatus status) =>
            SetFieldAsync<BoschArea, AreaStatus>(folderId, id, x => x.Status, status);

        public Task<bool> UpdateBoschDoorStatusAsync(string folderId, string id, BoschDoorStatus status) =>
            SetFieldAsync<BoschDoor, BoschDoorStatus>(folderId, id, x => x.Status, status);

        public Task<bool> UpdateBoschOutputStatusAsync(string folderId, string id, BoschOutputStatus status) =>
            SetFieldAsync<BoschOutput, BoschOutputStatus>(folderId, id, x => x.Status, status);

        public Task<bool> UpdateBoschPanelStatusAsync(string folderId, string id, PanelStatus status) =>
            SetFieldAsync<BoschPanel, PanelStatus>(folderId, id, x => x.Status, status);

        public Task<bool> UpdateBoschPointStatusAsync(string folderId, string id, PointStatus status) =>
            SetFieldAsync<BoschPoint, PointStatus>(folderId, id, x => x.Status, status);

        public Task<bool> UpdateBoschPanelLastPing(string folderId, string id) =>
            SetFieldAsync<BoschPanel, DateTime?>(folderId, id, x => x.LastPing, DateTime.UtcNow);

        public Task<bool> UpdateBoschServiceLastPing(string folderId, string id) =>
            SetFieldAsync<BoschService, DateTime?>(folderId, id, x => x.LastPing, DateTime.UtcNow);

        public Task<bool> UpdateLdapAgentPingAsync(string folderId, string id) =>
            SetFieldAsync<LdapAgent, DateTime?>(folderId, id, x => x.LastPing, DateTime.UtcNow);

        public Task<bool> UpdateLdapQueryLastSyncTimeAsync(string folderId, string id, DateTime dateTime) =>
            SetFieldAsync<LdapQuery, DateTime?>(folderId, id, x => x.LastSyncTime, dateTime);

        public Task<bool> UpdateLdapQueryLastUsnChangedAsync(string folderId, string id, long usnChanged) =>
            SetFieldAsync<LdapQuery, long?>(folderId, id, x => x.LastUsnChanged, usnChanged);

        /// <summary>
        /// Adds a package to the controller's installed packages; returns the controller before and
        /// after.
        /// </summary>
        public async Task<Tuple<Controller, Controller>> AddControllerPackageAsync(string folderId, string id, ControllerPackage package)
        {
            var controller = await SingleByIdAsync<Controller>(id, "Update");
            if (!(controller is IInstalledPackages installed))
                throw new KeepException(KeepExceptionMessages.CannotUpdateControllerPackage, $"{controller.GetType().Name} has no installed packages");

            installed.InstalledPackages = (installed.InstalledPackages ?? new ControllerPackage[0]).Concat(new[] { package }).ToArray();
            return await ReplaceOneAsync(controller, true);
        }

        /// <summary>
        /// Removes the named package from the controller's installed packages.
        /// </summary>
        public async Task<Tuple<Controller, Controller>> RemoveControllerPackageAsync(string folderId, string id, string packageName)
        {
            var controller = await SingleByIdAsync<Controller>(id, "Update");
            var installed = controller as IInstalledPackages;
            var package = installed?.InstalledPackages?.FirstOrDefault(x => x.PackageName == packageName);
            if (package == null)
                throw new KeepException(KeepExceptionMessages.CannotUpdateControllerPackage, $"Package {packageName} is not installed on the controller");

            installed.InstalledPackages = installed.InstalledPackages.Where(x => x != package).ToArray();
            return await ReplaceOneAsync(controller, true);
        }

        /// <summary>
        /// The objects linked to the controller (relation "Controller").
        /// </summary>
        public async Task<IEnumerable<T>> GetForControllerAsync<T>(string folderId, string controllerId) where T : KeepObject
        {
            var controller = controllerId.AsObjectId();
            return await KeepObjects.OfType<T>().Find(Builders<T>.Filter.ElemMatch(x => x.ObjectLinks,
                l => l.Relation == "Controller" && l.LinkedObjectId == controller)).ToListAsync();
        }

        public async Task<T> GetForControllerByIdAsync<T>(string folderId, string controllerId, string id) where T : KeepObject
        {
            return await SingleByIdAsync<T>(id, "Read");
        }

        /// <summary>
        /// Removes every link to the peripheral, then deletes it.
        /// </summary>
        public async Task<DorveviaPeripheral> DeleteDorveviaPeripheralAsync(string folderId, string id)
        {
            var peripheral = await SingleByIdAsync<DorveviaPeripheral>(id, "Update");
            await RemoveAllLinkedObjectAsync(peripheral.Id);
            return await DeleteObjectAsync<DorveviaPeripheral>(id);
        }

        /// <summary>
        /// Sets one field of an object in or below the folder, with the Update right on it; true
        /// when the object was found.
        /// </summary>
        private async Task<bool> SetFieldAsync<T, TField>(string folderId, string id, System.Linq.Expressions.Expression<Func<T, TField>> field, TField value)
            where T : KeepObject
        {
            var obj = await SingleByIdAsync<T>(id, "Update");
            var folder = folderId.AsObjectId();
            if (obj.Id != folder && obj.InFolderId != folder && !obj.ParentFolderIds.Contains(folder))
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, $"Unable to find {typeof(T).Name} {id} in folder {folderId}");

            var result = await KeepObjects.OfType<T>().UpdateOneAsync(Builders<T>.Filter.Eq(x => x.Id, obj.Id),
                Builders<T>.Update.Set(field, value));
            return result.MatchedCount > 0;
        }
    }
}
