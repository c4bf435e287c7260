/*
 * Serves HTTP endpoints that create, read, replace and delete panel records inside a folder, and
 * that update a panel's status and last-ping value. Get and Delete hand off directly to the base
 * controller's GetItem and DeleteItem. Post and Put first look up the owning service so its link
 * can be attached to the saved item, and Post also enforces a per-folder license count before
 * saving. Repository errors become 404 when the object is missing and 400 otherwise.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using System.Net;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using BoschPanel = Lanmerel.Keep.DomainModel.BoschPanel;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Every action binds folderId from this prefix; serviceId has no route segment, so Post and
    /// Put read it from the query string.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/boschpanels")]
    public class BoschPanelsController : BaseCrudController<BoschPanel, BoschPanelInfo>
    {
        public BoschPanelsController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService)
        {
        }

        [Route("{id}", Name = "getBoschPanel")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId, [FromUri]string id)
        {
            return await GetItem(folderId, id);
        }

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri]string folderId, [FromUri]string serviceId, [FromBody]BoschPanelInfo item)
        {
            try
            {
                var repo = await Repository;
                // The service must match both the folder and the id; a KeepException with
                // ObjectNotFound from this lookup ends as 404 below.
                var service = await repo.SingleByPredicateAsync<BoschService>(s => s.InFolderId == folderId.AsObjectId() && s.Id == serviceId.AsObjectId(), "Update");

                // The existing panel count in the folder feeds the license predicate: with a limit
                // of 5 and 5 panels, 5 > 5 is false, so the request gets 409 Conflict and nothing
                // is saved.
                var panelCount = await repo.GetObjectCountByInstanceScopeAsync(folderId, nameof(BoschPanel));
                if (!await repo.VerifyInstanceLicense(folderId, "HostedBoschPanel", currentLimit => currentLimit > panelCount))
                {
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict,
                        new
                        {
                            Error = "LicenseLimitViolation",
                            Message = $"Unable to Add {typeof(BoschPanel).Name}  because the license limit is reached"
                        });
                }

                // The route name matches the one on Get, and the service link is added alongside
                // the item's own links.
                return await PostItem("getBoschPanel", folderId, item, repo, additionalLinks: service.AsObjectLink("BoschService"));
            }
            catch (KeepException exc)
            {
                // Only ObjectNotFound maps to 404; any other KeepException returns 400 carrying
                // its error code and message.
                if (exc.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                return this.StatusCodeWithContent(HttpStatusCode.BadRequest,
                    new { Error = exc.Error.ToString(), Message = exc.Message });
            }
            catch (Exception exc)
            {
                // Exceptions of any other kind still yield 400, using the exception type name as
                // the error code.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest,
                    new { Error = exc.GetType().Name, Message = exc.Message });
            }
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri]string folderId, [FromUri]string id, [FromUri]string serviceId, [FromBody]BoschPanelInfo item)
        {
            try
            {
                var repo = await Repository;
                // Put only replaces an existing panel, so it runs no license check.
                var service = await repo.SingleByPredicateAsync<BoschService>(s => s.InFolderId == folderId.AsObjectId() && s.Id == serviceId.AsObjectId(), "Read");

                return await PutItem(folderId, id, item, repo, additionalLinks: service.AsObjectLink("BoschService"));
            }
            catch (KeepException exc)
            {
                if (exc.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                return this.StatusCodeWithContent(HttpStatusCode.BadRequest,
                    new { Error = exc.Error.ToString(), Message = exc.Message });
            }
            catch (Exception exc)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest,
                    new { Error = exc.GetType().Name, Message = exc.Message });
            }
        }

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri]string folderId, [FromUri]string id)
        {
            return await DeleteItem(folderId, id);
        }

        [Route("{id}/status")]
        [HttpPut]
        public async Task<IHttpActionResult> UpdateBoschPanelStatus([FromUri]string folderId, [FromUri]string id, [FromBody]PanelStatusItem statusItem)
        {
            try
            {
                var repo = await Repository;
                // The request body is mapped to the domain PanelStatus before being stored.
                await repo.UpdateBoschPanelStatusAsync(folderId, id, Mapper.Map<PanelStatus>(statusItem));
                return Ok();
            }
            catch (KeepException exc)
            {
                if (exc.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                // Only KeepException is caught here, so other exceptions leave the action, unlike
                // in Post and Put.
                return BadRequest(exc.Message);
            }
        }

        [Route("{id}/lastping")]
        [HttpPut]
        public async Task<IHttpActionResult> UpdateBoschPanelLastPing([FromUri]string folderId, [FromUri]string id)
        {
            try
            {
                var repo = await Repository;
                // The request carries no body; what the stored ping value is comes from the
                // repository method alone.
                await repo.UpdateBoschPanelLastPing(folderId, id);
                return Ok();
            }
            catch (KeepException exc)
            {
                if (exc.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                return BadRequest(exc.Message);
            }
        }
    }
}
