using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/boschpanels/{panelId}/boschpoints")]
    public class BoschPointsController : BaseCrudController<BoschPoint, BoschPointInfo>
    {

        /// <summary>
        /// All data access, mapping and messaging come through the base CRUD controller; this class
        /// only adds the panel scoping.
        /// </summary>
        public BoschPointsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService)
        {

        }

        /// <summary>
        /// Gets all boschPoint items
        /// </summary>
        /// <param name="folderId">Identifier for folder</param>
        /// <param name="panelId">Identifier for boschPanel</param>
        /// <returns>List of boschPoints</returns>
        /// <response code="200">OK - Operation succeeded.</response>
        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string panelId)
        {
            // Only points whose object links include a "BoschPanel" relation to panelId are
            // returned, with at most 1000 items from offset 0; anything past that count is not
            // returned.
            return await GetItems(folderId, false
                                , x => x.ObjectLinks.Any(ol => ol.Relation == "BoschPanel" && ol.LinkedObjectId == panelId.AsObjectId()), 0, 1000);
        }

        /// <summary>
        /// Gets a single boschPoint items
        /// </summary>
        /// <param name="folderId">Identifier for folder</param>
        /// <param name="panelId">Identifier for boschPanel</param>
        /// <param name="id">Identifier for boschPoint</param>
        /// <returns>BoschPoint instance</returns>
        /// <response code="200">OK - Operation succeeded.</response>
        /// <response code="404">Not Found - Folder not found.</response>
        [Route("{id}", Name = "getBoschPoint")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string panelId, [FromUri] string id)
        {
            // panelId is not used here, so a point is found by folder and id even when the route
            // names a different panel.
            return await GetItem(folderId, id, null);
        }

        /// <summary>
        /// Add new boschPoint
        /// </summary>
        /// <param name="folderId">Identifier for folder</param>
        /// <param name="panelId">Identifier for boschPanel</param>
        /// <param name="item">BoschPoint to be added</param>
        /// <response code="201">Created - New boschPoint created</response>
        /// <response code="400">Bad Request - Invalid value</response>
        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri] string panelId, [FromBody] BoschPointInfo item)
        {
            try
            {
                var repo = await Repository;
                // The panel lookup is filtered by both folder and panel id under the "Update"
                // permission, so a panel in another folder, or one the caller may not update,
                // yields no match and the request ends as 404 before anything is written.
                var parents = (await repo.SecureQueryFor<KeepObject>(x => x.InFolderId == folderId.AsObjectId() && x.Id == panelId.AsObjectId(), "Update")).ToArray();
                // Exactly one match is required; zero means the panel is missing or hidden from
                // this caller, and the Single calls below depend on this check having passed.
                if(parents.Count() != 1)
                {
                    return NotFound();
                }

                // The new point takes the panel's "BoschService" relation and a "BoschPanel" link
                // to the panel; that link is what the list query matches on, so a point created
                // without it would never be listed under the panel.
                return await PostItem("getBoschPoint", folderId, item, repo, null, null,
                    parents.Single(x => x is BoschPanel).GetRelation("BoschService"),
                    parents.Single(x => x is BoschPanel).AsObjectLink("BoschPanel")
                );
            }
            catch (KeepException e)
            {
                // A not-found from the base CRUD layer maps to 404, while every other domain error
                // maps to 400 with the error code and message.
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    Error = e.Error.ToString(),
                    Message = e.Message,
                });
            }
            catch (System.Exception e)
            {
                // Any other exception also becomes 400, with the exception type name as the error,
                // so the client gets a readable body rather than a server error.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    Error = e.GetType().Name,
                    Message = e.Message,
                });
            }
        }

        /// <summary>
        /// Update boschPoint with new information
        /// </summary>
        /// <param name="folderId">Identifier for folder that directly contains the boschPoint</param>
        /// <param name="panelId">Identifier for boschPanel</param>
        /// <param name="id">Identifier for boschPoint</param>
        /// <param name="item">BoschPoint with new information</param>
        /// <response code="200">OK - Operation succeeded</response>
        /// <response code="400">Bad Request - Invalid value</response>
        /// <response code="404">Not found</response>
        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string panelId, [FromUri] string id, [FromBody] BoschPointInfo item)
        {
            try
            {
                var repo = await Repository;
                var parents = (await repo.SecureQueryFor<KeepObject>(x => x.InFolderId == folderId.AsObjectId() && x.Id == panelId.AsObjectId(), "Update")).ToArray();
                if (parents.Count() != 1)
                {
                    return NotFound();
                }
                // Relinking on every update keeps the point tied to the panel named in the route;
                // a body that has lost its links is re-attached here.
                return await PutItem(folderId, id, item, repo,
                    parents.Single(x => x is BoschPanel).GetRelation("BoschService"),
                    parents.Single(x => x is BoschPanel).AsObjectLink("BoschPanel")
                );
            }
            catch (KeepException e)
            {
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    Error = e.Error.ToString(),
                    Message = e.Message,
                });
            }
            catch (System.Exception e)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    Error = e.GetType().Name,
                    Message = e.Message,
                });
            }
        }

        /// <summary>
        /// Delete the selected item
        /// </summary>
        /// <param name="folderId">Identifier for folder that directly contains the boschPoint</param>
        /// <param name="id">Identifier for boschPoint</param>
        /// <response code="200">OK - Operation succeeded</response>
        /// <response code="422">Unprocessable Entity - One or more referential integrity constraints resulted in delete being cancelled.  See response values.message</response>
        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            // An empty link array is passed, so panelId takes no part in the delete and the
            // route's panel segment is not checked.
            return await DeleteItem(folderId, id, null, System.Array.Empty<ObjectLink>());
        }

        /// <summary>
        /// Updates a boschPoint's status
        /// </summary>
        /// <param name="folderId">Identifier for folder</param>
        /// <param name="id">Identifier for boschPoint</param>
        /// <param name="statusItem">Status message for bosch point</param>
        /// <response code="200">OK - Status updated</response>
        /// <response code="400">Bad Request - Invalid value</response>
        /// <response code="404">Not Found - Attempt to update status for nonexistent bosch point</response>
        [Route("{id}/status")]
        [HttpPut]
        public async Task<IHttpActionResult> UpdateBoschPointStatus([FromUri] string folderId, [FromUri] string id, [FromBody] PointStatusItem statusItem)
        {
            try
            {
                // The incoming status is mapped to the domain PointStatus before storage; only a
                // not-found maps to 404, other domain errors map to 400, and non-domain exceptions
                // are not caught here.
                await (await Repository).UpdateBoschPointStatusAsync(folderId, id, Mapper.Map<PointStatus>(statusItem));
                return Ok();
            }
            catch (KeepException e)
            {
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                return BadRequest(e.Message);
            }
        }
    }
}
