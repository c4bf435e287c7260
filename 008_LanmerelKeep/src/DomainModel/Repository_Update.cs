using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Bson.Serialization;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Lanmerel.Keep.WebApi.Model;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Concrete implementation that accesses a database for object persistence.
    /// </summary>
    public partial class Repository : IRepository
    {
        /// <summary>
        /// Asynchronously installs a controller package.
        /// </summary>
        /// <param name="package">Contains the name and version of the controller package.</param>
        /// <param name="id">The database key for the controller to be updated.</param>
        /// <returns>A task that represents the asynchronous update operation.</returns>
        /// <exception cref="T:Lanmerel.Keep.DomainModel.KeepException">
        /// The controller associated with the specified identifier cannot be read. 
        /// The specified controller does not support controller packages.
        /// </exception>
        public async Task<Tuple<Controller, Controller>> InstallControllerPackageAsync(ControllerPackage package, string id)
        {
            var before = await SingleByIdAsync<Controller>(id, "Update");

            // Only controller types that implement IInstalledPackages can hold packages; any other
            // type is rejected before anything is written.
            var serialized = before as IInstalledPackages;

            if (serialized == null)
            {
                throw new KeepException(KeepExceptionMessages.CannotUpdateControllerPackage, "Controller does not support installing packages");
            }

            // Deep copy made through a BSON round trip while the read object is still unchanged.
            // The copy keeps the old package list, and the mutations below touch only the read
            // instance.
            var after = BsonSerializer.Deserialize(before.ToBsonDocument(), before.GetType()) as Controller;

            // A controller stored without a package list is treated as having none, so the filter
            // below has something to enumerate.
            if (serialized.InstalledPackages == null)
            {
                serialized.InstalledPackages = new ControllerPackage[0];
            }

            // Add the new package, excluding the package with the same name, if it already exists.
            serialized.InstalledPackages = new [] { package }                                       // New package,
                .Union(serialized.InstalledPackages.Where(x => x.PackageName != package.PackageName))   // Plus all old packages except...
                .ToArray();                                                                             // The old one with the same name.

            // Only the InstalledPackages field is overwritten; other fields of the stored document
            // are untouched. A missing id matches nothing, and no error is raised here for it.
            await KeepObjects
                .OfType<Controller>()
                .UpdateOneAsync(
                    x => 
                        x.Id == id.AsObjectId(), 
                    Builders<Controller>.Update
                        .Set("InstalledPackages", serialized.InstalledPackages)
                );

            // The first item is the copy with the old package list; the second is the read
            // instance, now holding the new list.
            return Tuple.Create(after, before);
        }

        /// <summary>
        /// Uninstalls a controller package.
        /// </summary>
        /// <param name="packageName">Name of the package to uninstall.</param>
        /// <param name="id">Database key for the controller.</param>
        /// <returns>Controller updated.</returns>
        /// <exception cref="KeepException">Thrown when the controller package cannot be updated.</exception>
        public async Task<Tuple<Controller, Controller>> UninstallControllerPackage(string packageName, string id)
        {
            var before = await SingleByIdAsync<Controller>(id, "Update");

            var serialized = before as IInstalledPackages;

            if (serialized == null)
            {
                throw new KeepException(KeepExceptionMessages.CannotUpdateControllerPackage, "Controller does not support installing packages");
            }

            // Copied before the check below, so a failed check throws without any write.
            var after = BsonSerializer.Deserialize(before.ToBsonDocument(), before.GetType()) as Controller;

            // Uninstalling a name that is not present, or uninstalling from a null list, fails
            // instead of writing an unchanged list.
            if ((serialized.InstalledPackages == null) || (!serialized.InstalledPackages.Any(x => x.PackageName == packageName)))
            {
                throw new KeepException(KeepExceptionMessages.CannotUpdateControllerPackage, "Package not currently installed on controller");
            }

            // Exclude the package with the given name.
            serialized.InstalledPackages = serialized.InstalledPackages
                .Where(x => x.PackageName != packageName)    // All old packages except...
                .ToArray();                              // The old one with the same name.

            await KeepObjects
                .OfType<Controller>()
                .UpdateOneAsync(
                    x => 
                        x.Id == id.AsObjectId(), 
                    Builders<Controller>.Update
                        .Set("InstalledPackages", serialized.InstalledPackages)
                );

            // As in install, the first item holds the pre-change list and the second holds the
            // updated one.
            return Tuple.Create(after, before);
        }
    }   // End Repository.
}   // End Lanmerel.Keep.DomainModel
