using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Manage Bosch Devices.
    /// </summary>
    /// <seealso cref="Lanmerel.Keep.WebApi.Controllers.BaseCrudController&lt;Lanmerel.Keep.DomainModel.BoschDevice, Lanmerel.Keep.WebApi.Model.BoschDeviceInfo&gt;" />
    [RoutePrefix("api/f/{folderId}/boschpanels/{panelId}/boschdevices")]
    public class BoschDevicesController : BaseCrudController<BoschDevice, BoschDeviceInfo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BoschDevicesController"/> class.
        /// </summary>
        /// <param name="factory">The factory.</param>
        /// <param name="mapper">The mapper.</param>
        public BoschDevicesController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService) { }

        /// <summary>
        /// Gets all Bosch devices for the given Bosch panel and folder.
        /// </summary>
        /// <param name="folderId">The folder identifier.</param>
        /// <param name="panelId">The panel identifier.</param>
        /// <returns></returns>
        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string panelId)
        {
            // Only devices carrying a "BoschPanel" link to this panel are returned. The 0 and 1000
            // are passed to GetItems unchanged.
            return await GetItems(folderId, false, x => x.ObjectLinks.Any(ol => ol.Relation == "BoschPanel" && ol.LinkedObjectId == panelId.AsObjectId()), 0, 1000);
        }

        /// <summary>
        /// Get the bosch device by id for the given panel and folder.
        /// </summary>
        /// <param name="folderId">The folder identifier.</param>
        /// <param name="panelId">The panel identifier.</param>
        /// <param name="id">The device identifier.</param>
        /// <returns></returns>
        [Route("{id}", Name = "getBoschDevice")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string panelId, [FromUri] string id)
        {
            // Only the folder and device id are passed on; panelId plays no part in this lookup.
            return await GetItem(folderId, id, null);
        }

        /// <summary>
        /// Adds the new Bosch device for the given folder and panel
        /// </summary>
        /// <param name="folderId">The folder identifier.</param>
        /// <param name="panelId">The panel identifier.</param>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri] string panelId, [FromBody] BoschDeviceInfo item)
        {
            try
            {
                var repo = await Repository;

                // ensure the bosch panel exists in the folder otherwise we can't link to it!
                var exists = await repo.SecureQueryFor<KeepObject>(x => x.InFolderId == folderId.AsObjectId() && x.Id == panelId.AsObjectId(), "Update");
                var foundExists = exists.ToArray();

                // The query matches on both folder and panel id, so an unknown panel, or one kept
                // in another folder, gives no match and a 404 before anything is written.
                if (foundExists.Count() != 1)
                    return NotFound();

                // The device takes the panel's BoschService relation and a "BoschPanel" link to
                // the panel; the list action finds devices through that "BoschPanel" link, so a
                // device saved without it would not be listed. If the single match is not a
                // BoschPanel, Single throws and the general catch returns 400.
                return await PostItem("getBoschDevice", folderId, item, repo, null, null, 
                    foundExists.Single(x => x is BoschPanel).GetRelation("BoschService"),
                    foundExists.Single(x => x is BoschPanel).AsObjectLink("BoschPanel")
                    );
            }
            catch (KeepException kex)
            {
                // ObjectNotFound is reported as 404; every other KeepException becomes 400 with
                // its error code and message.
                if (kex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = kex.Error.ToString(), Message = kex.Message });
            }
            catch (Exception ex)
            {
                // Any other exception, including the one from Single above, becomes 400 carrying
                // the exception type name and message.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = ex.GetType().Name, Message = ex.Message });
            }
        }

        /// <summary>
        /// Updates the specified BoschDevice for the given folder and panel
        /// </summary>
        /// <param name="folderId">The folder identifier.</param>
        /// <param name="panelId">The panel identifier.</param>
        /// <param name="id">The item identifier.</param>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string panelId, [FromUri] string id, [FromBody] BoschDeviceInfo item)
        {
            try
            {
                var repo = await Repository;

                // ensure the bosch panel exists in the folder otherwise we can't link to it!
                var exists = await repo.SecureQueryFor<KeepObject>(x => x.InFolderId == folderId.AsObjectId() && x.Id == panelId.AsObjectId(), "Update");
                var foundExists = exists.ToArray();

                // Same rule as in Post: the panel must be found in this folder before the device
                // is linked to it.
                if (foundExists.Count() != 1)
                    return NotFound();

                // The same two links as in Post are handed to PutItem, so an updated device keeps
                // its tie to this panel and its BoschService.
                return await PutItem(folderId, id, item, repo, 
                    foundExists.Single(x => x is BoschPanel).GetRelation("BoschService"),
                    foundExists.Single(x => x is BoschPanel).AsObjectLink("BoschPanel")
                );
            }
            catch (KeepException kex)
            {
                if (kex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = kex.Error.ToString(), Message = kex.Message });
            }
            catch (Exception ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = ex.GetType().Name, Message = ex.Message });
            }
        }

        /// <summary>
        /// Deletes the specified Bosch device for the given folder.
        /// </summary>
        /// <param name="folderId">The folder identifier.</param>
        /// <param name="id">The item identifier.</param>
        /// <returns></returns>
        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            // An empty link array is passed, so the delete carries no panel link.
            return await DeleteItem(folderId, id, null, Array.Empty<ObjectLink>());           
        }
    }
}
