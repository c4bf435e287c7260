/*
 * Exposes HTTP endpoints for Bosch outputs that sit under a Bosch panel inside a folder, mostly by
 * delegating to the generic helpers of BaseCrudController. Post and Put first load the panel
 * through a permission-checked query with the "Update" action. They require exactly one match,
 * then pass the panel's "BoschService" relation and a "BoschPanel" link on to the base helpers.
 * Failures come back as 404 for a missing object and 400 otherwise. Status updates skip the base
 * helpers: they map the request body and call the repository directly.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Flurl.Http;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Helpers;
using MongoDB.Driver;
using Newtonsoft.Json;
using HttpStatusCode = System.Net.HttpStatusCode;
using MimeKit;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Every route binds folderId and panelId from this prefix, even on actions that ignore
    /// panelId.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/boschpanels/{panelId}/boschoutputs")]
    public class BoschOutputsController : BaseCrudController<BoschOutput, BoschOutputInfo>
    {
        public BoschOutputsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService)
        {
        }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string panelId)
        {

            // An output belongs to the panel when one of its object links has relation
            // "BoschPanel" and targets the panel id; 0 and 1000 are passed as paging arguments.
            return await GetItems(folderId, false, x => x.ObjectLinks.Any(ol => ol.Relation == "BoschPanel" && ol.LinkedObjectId == panelId.AsObjectId()), 0, 1000);

        }

        [Route("{id}", Name = "getBoschOutput")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string panelId,
            [FromUri] string id) => await GetItem(folderId, id, null);

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri] string panelId, [FromBody] BoschOutputInfo item)
        {
            try
            {
                var repository = await Repository;
                // Filtering on both folder and id means a panel from another folder, or one the
                // caller may not update, yields no result rather than an error.
                var objectsWithLink = await repository.SecureQueryFor<KeepObject>(x =>
                    x.InFolderId == folderId.AsObjectId() && x.Id == panelId.AsObjectId(), "Update"
                );
                var actual = objectsWithLink.ToArray();
                // Zero results give 404; with an id match there can be at most one, so this also
                // protects the Single calls below.
                if (actual.Count() != 1)
                {
                    return NotFound();
                }
                // If the one object found is not a BoschPanel, Single throws
                // InvalidOperationException, which the general catch turns into a 400 with that
                // exception's type name.
                return await PostItem("getBoschOutput", folderId, item, repository, null, null,
                    actual.Single(x => x is BoschPanel).GetRelation("BoschService"),
                    actual.Single(x => x is BoschPanel).AsObjectLink("BoschPanel"));
            }catch(KeepException e)
            {
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                // Other KeepException errors keep their error code as text in the body so the
                // client can tell them apart.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = e.Error.ToString(), message = e.Message });
            }
            catch(Exception e)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new {error = e.GetType().Name, message = e.Message});
            }
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string panelId, [FromUri]string id, [FromBody] BoschOutputInfo item)
        {
            try
            {
                var repository = await Repository;
                var objectsWithLink = await repository.SecureQueryFor<KeepObject>(x =>
                    x.InFolderId == folderId.AsObjectId() && x.Id == panelId.AsObjectId(), "Update"
                );
                var actual = objectsWithLink.ToArray();
                if (actual.Count() != 1)
                {
                    return NotFound();
                }
                // Put repeats Post's lookup so an updated output is tied to the same panel service
                // relation and panel link as a new one.
                return await PutItem(folderId,
                    id, item, repository,
                    actual.Single(x => x is BoschPanel).GetRelation("BoschService"),
                    actual.Single(x => x is BoschPanel).AsObjectLink("BoschPanel"));
            }
            catch (KeepException e)
            {
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = e.Error.ToString(), message = e.Message });
            }
            catch (Exception e)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = e.GetType().Name, message = e.Message });
            }
        }

        /// <summary>
        /// The panel segment of the route is not bound here; the output is found by folder and id
        /// alone.
        /// </summary>
        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id) =>
            await DeleteItem(folderId, id, null);


        [Route("{id}/status")]
        [HttpPut]
        public async Task<IHttpActionResult> UpdateBoschOutputStatus([FromUri] string folderId, [FromUri] string id, [FromBody] BoschOutputStatusItem statusItem)
        {
            try
            {
                // The mapped BoschOutputStatus replaces nothing but what the repository method
                // writes; the output's links are not rechecked against the panel.
                await (await Repository).UpdateBoschOutputStatusAsync(folderId, id, Mapper.Map<BoschOutputStatus>(statusItem));
                return Ok();
            }
            catch (KeepException e)
            {
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                // Only KeepException is caught in this action, so any other exception is not
                // turned into a 400 here.
                return BadRequest(e.Message);
            }
        }


    }
}
