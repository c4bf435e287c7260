namespace Lanmerel.Keep.WebApi.Controllers
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using System.Web.Http;
    using AutoMapper;
    using DomainModel;
    using MongoDB.Bson;
    using Serilog;
    using WebApi.Model;

    /// <summary>
    /// Reader Bosch door controller
    /// </summary>
    [RoutePrefix("api/f/{folderId}/boschpanels/{panelId}/boschdoors")]
    public class BoschDoorsController : BaseCrudController<BoschDoor, BoschDoorInfo>
    {
        /// <summary>
        /// Create a new instance of the <see cref="BoschDoorsController" />.
        /// </summary>
        public BoschDoorsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService)
        {
        }

        /// <summary>
        /// Gets all the Bosch doors.
        /// </summary>
        /// <param name="folderId">folder id to query</param>
        /// <param name="panelId">Bosch panel id to query</param>
        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string panelId)
        {
            // Only doors that carry a "BoschPanel" object link to this panel are listed; at most
            // 1000 are returned, starting at offset 0, so a panel with more doors yields a
            // truncated list.
            return await GetItems(folderId,
                                  false,
                                  x => x.ObjectLinks.Any(ol => ol.Relation == "BoschPanel" && ol.LinkedObjectId == panelId.AsObjectId()),
                                  0,
                                  1000);
        }

        /// <summary>
        /// Gets a Bosch door.
        /// </summary>
        /// <param name="folderId">folder id to query</param>
        /// <param name="panelId">Bosch panel id to query</param>
        /// <param name="id">Bosch door id to query</param>
        [Route("{id}", Name = "getBoschDoor")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string panelId, [FromUri] string id)
        {
            // The panelId is not checked here, so a door is read by folder and id even when it
            // belongs to a different panel.
            return await GetItem(folderId, id);
        }

        /// <summary>
        /// Adds a Bosch door.
        /// </summary>
        /// <param name="folderId">folder id to query</param>
        /// <param name="panelId">Bosch panel id to query</param>
        /// <param name="item">door info to add</param>
        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri] string panelId, [FromBody] BoschDoorInfo item)
        {
            try
            {
                var repo = await Repository;
                // The lookup returns the panel only if it lies in this folder and the caller holds
                // the "Update" right on it; otherwise the result is empty.
                var results = await repo.SecureQueryFor<KeepObject>(x => x.InFolderId == folderId.AsObjectId() && x.Id == panelId.AsObjectId(), "Update");

                // Exactly one match is required; an empty result answers 404 before the Single
                // calls below, which would otherwise throw.
                if (results.ToArray().Count() != 1)
                {
                    return NotFound();
                }

                var relations = results.ToArray();
                // The new door is linked to the panel's "BoschService" relation and to the panel
                // itself, so both links come from the matched panel and not from the request body.
                return await PostItem("getBoschDoor",
                                      folderId,
                                      item,
                                      repo,
                                      null,
                                      null,
                                      relations.Single(x => x is BoschPanel).GetRelation("BoschService"),
                                      relations.Single(x => x is BoschPanel).AsObjectLink("BoschPanel"));
            }
            catch (KeepException ke)
            {
                // A missing object raised further down is answered as 404 rather than as a bad
                // request.
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                // Other domain errors return 400 with the error code and its message.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { message = ke.Error.ToString(), inner = ke.Message });
            }
            catch (Exception ex)
            {
                // Any other exception also becomes 400, reporting its type name and message.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { message = ex.GetType().Name, inner = ex.Message });
            }
        }

        /// <summary>
        /// Update a Bosch door.
        /// </summary>
        /// <param name="folderId">folder id to query</param>
        /// <param name="panelId">Bosch panel id to query</param>
        /// <param name="id">Bosch door id to query</param>
        /// <param name="item">door info</param>
        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string panelId, [FromUri] string id, [FromBody] BoschDoorInfo item)
        {
            try
            {
                var repo = await Repository;
                // As in Post, the panel must be in this folder and be updatable by the caller
                // before the door is changed.
                var results = await repo.SecureQueryFor<KeepObject>(x => x.InFolderId == folderId.AsObjectId() && x.Id == panelId.AsObjectId(), "Update");

                if (results.ToArray().Count() != 1)
                {
                    return NotFound();
                }

                var relations = results.ToArray();
                // The door's links to the service and the panel are refreshed from the current
                // panel on every update.
                return await PutItem(folderId,
                                     id,
                                     item,
                                     repo,
                                     relations.Single(x => x is BoschPanel).GetRelation("BoschService"),
                                     relations.Single(x => x is BoschPanel).AsObjectLink("BoschPanel"));
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { message = ke.Error.ToString(), inner = ke.Message });
            }
            catch (Exception ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { message = ex.GetType().Name, inner = ex.Message });
            }
        }

        /// <summary>
        /// Deletes a Bosch door.
        /// </summary>
        /// <param name="folderId">folder id to query</param>
        /// <param name="id">Bosch door id to query</param>
        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            // Deletion uses only folder and id; the panel segment of the route is not checked.
            return await DeleteItem(folderId, id);
        }

        /// <summary>
        /// Update Bosch door status
        /// </summary>
        [Route("{id}/status")]
        [HttpPut]
        public async Task<IHttpActionResult> UpdateBoschDoorStatus([FromUri] string folderId, [FromUri] string id, [FromBody] BoschDoorStatusItem statusItem)
        {
            try
            {
                var repo = await Repository;
                // The status body is mapped to the domain status type before it is stored; the
                // panel is not looked up for this call.
                await repo.UpdateBoschDoorStatusAsync(folderId, id, Mapper.Map<BoschDoorStatus>(statusItem));
                return Ok();
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                // Only KeepException is handled here; other exceptions are not turned into a 400
                // as they are in Post and Put.
                return BadRequest(ke.Message);
            }
        }
    }

}
