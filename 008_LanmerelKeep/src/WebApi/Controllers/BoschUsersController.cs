/*
 * Serves list, get, create, update and delete requests for BoschUser records that sit under a
 * panel within a folder, building on the shared CRUD base controller. Create and update first load
 * the panel with an "Update" permission check, then pass the panel's "BoschService" relation and a
 * "BoschPanel" link to the base, so saved users stay tied to that panel. Exceptions from those two
 * become 404 or 400 responses.
 */
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Each route carries both folderId and panelId, but only listing, create and update use
    /// panelId.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/boschpanels/{panelId}/boschusers")]
    public class BoschUsersController : BaseCrudController<BoschUser, BoschUserInfo>
    {
        public BoschUsersController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(
            factory, mapper, messageService)
        {
        }


        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string panelId)
        {
            // Returns only users in the folder whose object links hold a "BoschPanel" relation
            // pointing at panelId.
            return await GetItems(folderId, false, x => x.ObjectLinks.Any(ol => ol.Relation == "BoschPanel" && ol.LinkedObjectId == panelId.AsObjectId()));
        }

        [Route("{id}", Name = "getBoschUser")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string panelId, [FromUri] string id)
        {
            // The panelId from the route is not checked here, so any user in the folder can be
            // fetched under any panel path.
            return await GetItem(folderId, id);
        }

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri] string panelId, [FromBody] BoschUserInfo item)
        {
            try
            {
                // Verify BoschPanel itself exists by ID. If not, return a not found error to the caller.
                var repo = await Repository;
                // The query matches on both folder and id and runs under the "Update" permission,
                // so a panel in another folder or one the caller may not update yields no rows.
                var bp = (await repo.SecureQueryFor<KeepObject>(x => x.InFolderId == folderId.AsObjectId() && x.Id == panelId.AsObjectId(), "Update")).ToArray();
                // Zero or several matches end as 404 before any write is attempted.
                if(bp.Length!=1) return NotFound();

                // If the one match is not a BoschPanel, Single throws, and the general catch below
                // turns that into a 400.
                return await PostItem("getBoschUser", folderId, item, repo, null, null, bp.Single(x => x is BoschPanel).GetRelation("BoschService"), bp.Single(x => x is BoschPanel).AsObjectLink("BoschPanel"));
            }
            catch (KeepException ex)
            {
                // A missing object maps to 404; every other KeepException becomes 400 with its
                // error code and message.
                if (ex.Error == KeepExceptionMessages.ObjectNotFound) return NotFound();
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = ex.Error.ToString(), ex.Message });
            }
            catch (Exception ex)
            {
                // Any other exception is reported as 400 with its type name.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = ex.GetType().Name, ex.Message });
            }
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string panelId, [FromUri] string id, [FromBody] BoschUserInfo item)
        {
            try
            {
                // Verify BoschPanel itself exists by ID. If not, return a not found error to the caller.
                var repo = await Repository;
                var bp = (await repo.SecureQueryFor<KeepObject>(x => x.InFolderId == folderId.AsObjectId() && x.Id == panelId.AsObjectId(), "Update")).ToArray();
                if (bp.Length != 1) return NotFound();

                // Update re-applies the same panel relation and link as create, after the same
                // lookup.
                return await PutItem(folderId, id, item, repo, bp.Single(x => x is BoschPanel).GetRelation("BoschService"), bp.Single(x => x is BoschPanel).AsObjectLink("BoschPanel"));
            }
            catch (KeepException ex)
            {
                if (ex.Error == KeepExceptionMessages.ObjectNotFound) return NotFound();
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = ex.Error.ToString(), ex.Message });
            }
            catch (Exception ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = ex.GetType().Name, ex.Message });
            }
        }

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            // Delete takes no panelId, so it removes a user by folder and id only.
            return await DeleteItem(folderId, id);
        }
    }
}
