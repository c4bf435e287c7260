/*
 * Serves create, read, update and delete endpoints for Bosch areas nested under a panel in a
 * folder, handing storage and response building to the inherited BaseCrudController helpers.
 * Listing keeps only areas linked to the panel under the "BoschPanel" relation. Create and update
 * first load the panel through a secured query with the "Update" permission, then pass the panel's
 * "BoschService" relation and a "BoschPanel" link to it as extra links. A separate status endpoint
 * maps the body to AreaStatus and sends it to the repository.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/boschpanels/{panelId}/boschareas")]
    public class BoschAreasController : BaseCrudController<BoschArea, BoschAreaInfo>
    {
        public BoschAreasController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService)
        {
        }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string panelId)
        {
            // An area is returned only if one of its object links has the relation "BoschPanel"
            // and a linked id equal to panelId.
            return await GetItems(folderId, false, x => x.ObjectLinks.Any(ol => ol.Relation == "BoschPanel" && ol.LinkedObjectId == panelId.AsObjectId()));
        }

        [Route("{id}", Name = "getBoschArea")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string panelId, [FromUri] string id)
        {
            return await GetItem(folderId, id);
        }

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri] string panelId, [FromBody] BoschAreaInfo item)
        {
            try
            {
                var repository = await Repository;

                // The query matches both folder and panel id and asks for "Update" permission. A
                // panel in another folder, or one the caller may not update, yields zero items.
                var existingItems = (await repository.SecureQueryFor<KeepObject>(x => x.InFolderId == folderId.AsObjectId() && x.Id == panelId.AsObjectId(), "Update")).ToArray();
                // Exactly one match is required; zero results return 404 before any area is
                // written.
                if (existingItems.Count() != 1)
                {
                    return NotFound();
                }

                // If the single matched object is not a BoschPanel, Single throws
                // InvalidOperationException, which the general catch below turns into a 400
                // response.
                return await PostItem("getBoschArea", folderId, item, repository, additionalLinks: new[] { existingItems.Single(x => x is BoschPanel).GetRelation("BoschService"), existingItems.Single(x => x is BoschPanel).AsObjectLink("BoschPanel") });
            }
            catch (KeepException ke)
            {
                // ObjectNotFound maps to 404. Every other KeepException becomes a 400 whose body
                // carries the error code name and message.
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { type = ke.Error.ToString(), message = ke.Message });
            }
            catch (Exception e)
            {
                // thrown from ObjectId(x)
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { type = e.GetType().Name, message = e.Message});
            }
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string panelId, [FromUri] string id, [FromBody] BoschAreaInfo item)
        {
            try
            {
                var repository = await Repository;

                var existingItems = (await repository.SecureQueryFor<KeepObject>(x => x.InFolderId == folderId.AsObjectId() && x.Id == panelId.AsObjectId(), "Update")).ToArray();
                if (existingItems.Count() != 1)
                {
                    return NotFound();
                }

                // The same two panel-derived links are passed on update as on create, so PutItem
                // receives identical link input for both operations.
                return await PutItem(folderId, id, item, repository, additionalLinks: new[] { existingItems.Single(x => x is BoschPanel).GetRelation("BoschService"), existingItems.Single(x => x is BoschPanel).AsObjectLink("BoschPanel") });
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { type = ke.Error.ToString(), message = ke.Message });
            }
            catch (Exception e)
            {
                // thrown from ObjectId(x)
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { type = e.GetType().Name, message = e.Message });
            }
        }

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            // Deletion uses only the folder and area id. The panelId route segment is not bound,
            // so no panel lookup happens here.
            return await DeleteItem(folderId, id);
        }

        [Route("{id}/status")]
        [HttpPut]
        public async Task<IHttpActionResult> UpdateBoschAreaStatus([FromUri] string folderId, [FromUri] string id, [FromBody] AreaStatusItem statusItem)
        {
            try
            {
                var repo = await this.Repository;

                // AutoMapper converts the request's AreaStatusItem into the domain AreaStatus
                // before the repository call.
                await repo.UpdateBoschAreaStatusAsync(folderId, id, this.Mapper.Map<AreaStatus>(statusItem));
                return this.Ok();
            }
            catch (KeepException e)
            {
                // Only KeepException is caught here, so any other exception propagates out of this
                // action.
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return this.NotFound();
                }
                else
                {
                    // Unlike Post and Put, the 400 response here carries only the exception
                    // message, not the error type.
                    return this.BadRequest(e.Message);
                }
            }
        }
    }
}
