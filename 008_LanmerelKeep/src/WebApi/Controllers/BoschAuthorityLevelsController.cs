/*
 * Exposes create, read, update and delete endpoints for authority levels nested under a panel in a
 * folder, handing storage, mapping and responses to the base CRUD controller. Listing returns
 * items linked to the route's panel. Create and update first run a secured query that needs
 * "Update" permission on that panel in that folder, then pass links to the panel and to its
 * "BoschService" relation so the saved item stays attached to both.
 */
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/boschpanels/{panelId}/boschauthoritylevels")]
    public class BoschAuthorityLevelsController : BaseCrudController<BoschAuthorityLevel, BoschAuthorityLevelInfo>
    {
        public BoschAuthorityLevelsController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService)
        {
        }

        [Route("")]
        [System.Web.Http.HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId, [FromUri]string panelId)
        {
            // Keeps only items whose object links hold a "BoschPanel" relation pointing at the
            // panel id from the route.
            return await GetItems(folderId, false, x => x.ObjectLinks.Any(ol => ol.Relation == "BoschPanel" && ol.LinkedObjectId == panelId.AsObjectId()), 0, 1000);
        }

        /// <summary>
        /// FindById
        /// </summary>
        [Route("{id}", Name = "getBoschAuthorityLevel")]
        [System.Web.Http.HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId, [FromUri]string panelId,[FromUri]string id)
        {
            // panelId is not used here, so the item is looked up by folder and id alone, whatever
            // panel the route names.
            return await base.GetItem(folderId, id, null);
        }

        [Route("")]
        [System.Web.Http.HttpPost]
        public async Task<IHttpActionResult> Post([FromUri]string folderId, [FromUri]string panelId, [FromBody]BoschAuthorityLevelInfo item)
        {
            try
            {
                var repo = await base.Repository;
                // Make sure the user has permissions to update the panel in this folder
                var securedPanel = await repo.SecureQueryFor<KeepObject>(x => x.InFolderId == folderId.AsObjectId() && x.Id == panelId.AsObjectId(), "Update");

                var panel = securedPanel.ToArray();

                // Zero matches covers a panel that is missing, sits in another folder, or that the
                // caller may not update; each case answers 404.
                if (panel.Count() != 1)
                {
                    return base.NotFound();
                }
                // Single with the BoschPanel test throws if the one match is some other object
                // type, and the catch below turns that into a 400. The route name lets the base
                // point to the new item's get-by-id route.
                return await PostItem("getBoschAuthorityLevel", folderId, item, repo, null, null, new ObjectLink[] { panel.Single(x => x is BoschPanel).GetRelation("BoschService"), panel.Single(x => x is BoschPanel).AsObjectLink("BoschPanel") });
            }
            catch (KeepException exception)
            {
                // ObjectNotFound becomes 404, so a missing referenced object answers like a
                // missing panel; any other KeepException becomes 400 with its error code as text.
                if (exception.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return base.NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = exception.Error.ToString(), message = exception.Message });
            }
            catch (Exception ex)
            {
                // Any other exception also becomes 400, reporting the exception type name and its
                // message.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = ex.GetType().Name, message = ex.Message });
            }
        }

        [Route("{id}")]
        [System.Web.Http.HttpPut]
        public async Task<IHttpActionResult> Put([FromUri]string folderId, [FromUri]string panelId, [FromUri]string id, [FromBody]BoschAuthorityLevelInfo item)
        {
            try
            {
                var repo = await base.Repository;
                // Make sure the user has permissions to update the panel in this folder
                var securedPanel = await repo.SecureQueryFor<KeepObject>(x => x.InFolderId == folderId.AsObjectId() && x.Id == panelId.AsObjectId(), "Update");

                var panel = securedPanel.ToArray();

                if (panel.Count() != 1)
                {
                    return base.NotFound();
                }
                // Update re-sends the same two links that Post attaches.
                return await PutItem(folderId, id, item, repo, new ObjectLink[] { panel.Single(x => x is BoschPanel).GetRelation("BoschService"), panel.Single(x => x is BoschPanel).AsObjectLink("BoschPanel") });
            }
            catch (KeepException exception)
            {
                if (exception.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return base.NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = exception.Error.ToString(), message = exception.Message });
            }
            catch (Exception ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = ex.GetType().Name, message = ex.Message });
            }
        }

        [Route("{id}")]
        [System.Web.Http.HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri]string folderId, [FromUri]string id)
        {
            // Delete passes an empty link set and takes no panelId, so it removes by folder and id
            // only.
            return await base.DeleteItem(folderId, id, null, Array.Empty<ObjectLink>());
        }
    }
}
