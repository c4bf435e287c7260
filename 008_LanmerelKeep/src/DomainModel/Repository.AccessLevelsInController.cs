using System;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.IdGenerators;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Concrete implementation that accesses a database for object persistence.
    /// </summary>
    public partial class Repository : IRepository
    {
        /// <summary>
        /// Asynchronously reads all data in an access level that is associated with a specific controller.
        /// </summary>
        /// <param name="folderId">Identifier for the folder that contains the local area.</param>
        /// <param name="controllerId">Identifier for the controller associated with the access level.</param>
        /// <param name="localAreaId">Identifier for the local area that contains the access level.</param>
        /// <returns>A task that represents the asynchronous read operation.</returns>
        /// <exception cref="T:Lanmerel.Keep.DomainModel.KeepException">
        /// A security descriptor is not found for the local area.
        /// Access is denied to the object in the local area.
        /// The controller associated with the access level cannot be found.
        /// The access level in the local area cannot be found.
        /// </exception>
        public async Task<LocalArea> ReadAccessLevelsInControllerAsync(string folderId, string controllerId, string localAreaId)
        {
            // Only the read itself matters here; its result does not enter the query below.
            var controller = await SingleByIdAsync<Controller>(controllerId);

            // All three conditions must hold: the area sits in the given folder, carries a link
            // with relation "Controller" to this controller, and has the given id. An area in
            // another folder, or one not linked to the controller, does not match even when its id
            // is right.
            return await SingleByPredicateAsync<LocalArea>(
                x => 
                    x.InFolderId == folderId.AsObjectId()
                    && x.ObjectLinks.Any(link => link.Relation == "Controller" && link.LinkedObjectId == controllerId.AsObjectId())
                    && x.Id == localAreaId.AsObjectId()
                );
        }
    }   // End Repository.
}   // End Lanmerel.Keep.DomainModel
