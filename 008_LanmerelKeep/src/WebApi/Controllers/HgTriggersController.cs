/*
 * Manages the triggers that belong to one controller inside a folder: list, fetch, create, update
 * and delete. Each action works through controller- and folder-scoped repository calls. Create,
 * update and delete then publish an object-modification event through EventMessageController after
 * the repository write returns. That event carries the acting user, the client device and the
 * before or after data. Most actions map ObjectNotFound to 404, other KeepExceptions to 400 after
 * logging, and anything else to 500. Delete catches only KeepException and returns 400 for all of
 * them.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/controllers/{controllerId}/triggers")]
    public class HgTriggersController : BaseCrudController<HgTrigger, HgTriggerInfo>
    {
        public HgTriggersController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string controllerId)
        {
            try
            {
                IRepository repo = await Repository;
                // Triggers are looked up by both folder and controller, so a controller id from
                // another folder yields no match rather than that folder's triggers.
                var triggers = await repo.GetForControllerAsync<HgTrigger>(folderId, controllerId);
                return Ok(Mapper.Map<IEnumerable<HgTriggerInfo>>(triggers));
            }
            catch (KeepException x)
            {
                if (x.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();
                Serilog.Log.Error(x, "Unexpected KeepException {error}. {message}", x.Error, x.Message);
                return BadRequest(x.Message);
            }
            catch (Exception x)
            {
                // Non-Keep exceptions are logged without extra context and returned as 500 with
                // the exception.
                Serilog.Log.Error(x, "Unxpected exception");
                return InternalServerError(x);
            }
        }

        [Route("{id}", Name = "getTrigger")]
        [HttpGet]
        public async Task<IHttpActionResult> GetById([FromUri] string folderId, [FromUri] string controllerId, [FromUri] string id)
        {
            try
            {
                IRepository repo = await Repository;
                // Both the folder and controller scope apply, so a trigger id that exists
                // elsewhere is treated by the repository call rather than returned directly.
                HgTrigger hgTrigger = await repo.GetForControllerByIdAsync<HgTrigger>(folderId, controllerId, id);
                return Ok(Mapper.Map<HgTriggerInfo>(hgTrigger));
            }
            catch (KeepException x)
            {
                if (x.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();
                Serilog.Log.Error(x, "Unexpected KeepException {error}. {message}", x.Error, x.Message);
                return BadRequest(x.Message);
            }
            catch (Exception x)
            {
                Serilog.Log.Error(x, "Unxpected exception");
                return InternalServerError(x);
            }

        }

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri] string controllerId, [FromBody] HgTriggerInfo itemInfo)
        {
            try
            {
                IRepository repo = await Repository;
                // The client body becomes a fresh domain object; nothing stored is merged in on
                // create, unlike Put.
                HgTrigger hgTrigger = Mapper.Map<HgTrigger>(itemInfo);
                // create
                var response = await repo.AddToControllerAsync(folderId, controllerId, hgTrigger);
                // The controller's info supplies the name, Href and Key for the event's
                // related-object link.
                var controllerInfo = Mapper.Map<ControllerInfo>(response.Item1);
                // The event lists both the trigger and Controller type names. Its Href is the POST
                // request path, which is the collection path rather than the new item's. Its Key
                // is taken from the request body, and AfterData comes from the repository's stored
                // trigger.
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId, new ObjectModEventData { ClientDeviceId = ClientDeviceId, CommonName = hgTrigger.CommonName, Action="POST", Href = Request.RequestUri.AbsolutePath, Key = itemInfo.Key, Types=new [] { hgTrigger.GetType().Name, typeof(Controller).Name },
                    RelatedObjects = new [] { new ObjectLinkItem { CommonName = controllerInfo.CommonName, Href = controllerInfo.Href, LinkedObjectKey = controllerInfo.Key, Relation="Controller" } },
                    User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                    AfterData = Mapper.Map<HgTriggerInfo>(response.Item2) }.ToBsonDocument(), true, false, hgTrigger.AsObjectLink(hgTrigger.GetType().Name), repo.CurrentUser.AsObjectLink("User"));

                // hgTrigger.Id is read after AddToControllerAsync, so the Location uses whatever
                // Id the add left on this object. The route values must match the {folderId},
                // {controllerId} and {id} placeholders of "getTrigger".
                return CreatedAtRoute("getTrigger", new { folderId = folderId, controllerId = controllerId, id = hgTrigger.Id.ToString() }, Mapper.Map<HgTriggerInfo>(hgTrigger));
            }
            catch (KeepException x)
            {
                if (x.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();
                Serilog.Log.Error(x, "Unexpected KeepException {error}. {message}", x.Error, x.Message);
                return BadRequest(x.Message);
            }
            catch (Exception x)
            {
                Serilog.Log.Error(x, "Unxpected exception");
                return InternalServerError(x);
            }
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string controllerId, [FromUri] string id, [FromBody] HgTriggerInfo itemInfo)
        {
            try
            {
                IRepository repo = await Repository;
                // AutoMapper's Map(source, destination) overlays the body onto the stored trigger
                // loaded for "Update". Fields the mapping does not write keep their stored values.
                HgTrigger hgTrigger = Mapper.Map(itemInfo, await repo.SingleByIdAsync<HgTrigger>(id.AsObjectId(), "Update"));
                // Id and InFolderId are reset from the route after mapping, so the URL, not the
                // body, decides which trigger and folder are written.
                hgTrigger.Id = id.AsObjectId();
                hgTrigger.InFolderId = folderId.AsObjectId();

                // The controller is loaded before UpdateAsync, so if this lookup throws, no update
                // is written and no event is sent.
                Controller controller = await repo.SingleByIdAsync<Controller>(controllerId.AsObjectId());
                var controllerInfo = Mapper.Map<ControllerInfo>(controller);

                // Item2 of the response is the updated trigger; it becomes the event's AfterData.
                var response = await repo.UpdateAsync(hgTrigger);
                // The event Key is the route id, and the related object and user are built the
                // same way as in Post.
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId, new ObjectModEventData { ClientDeviceId = this.ClientDeviceId, CommonName = hgTrigger.CommonName, Action = "PUT", Href = this.Request.RequestUri.AbsolutePath, Key = id, Types = new[] { hgTrigger.GetType().Name, typeof(Controller).Name },
                    RelatedObjects = new[] { new ObjectLinkItem { CommonName = controllerInfo.CommonName, Href = controllerInfo.Href, LinkedObjectKey = controllerInfo.Key, Relation = "Controller" } },
                    User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                    AfterData = Mapper.Map<HgTriggerInfo>(response.Item2) }.ToBsonDocument(), true, false, hgTrigger.AsObjectLink(hgTrigger.GetType().Name), repo.CurrentUser.AsObjectLink("User"));
                // A successful update returns 200 with no body; clients must GET the item to see
                // the stored result.
                return Ok();
            }
            catch (KeepException x)
            {
                if (x.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();
                Serilog.Log.Error(x, "Unexpected KeepException {error}. {message}", x.Error, x.Message);
                return BadRequest(x.Message);
            }
            catch (Exception x)
            {
                Serilog.Log.Error(x, "Unxpected exception");
                return InternalServerError(x);
            }
        }
        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri]string folderId, [FromUri] string controllerId, [FromUri]string id)
        {
            try
            {
                IRepository repo = await Repository;
                // The repository deletes by folder and trigger id and returns the removed trigger,
                // which supplies the event's data.
                HgTrigger hgTrigger = await repo.DeleteAsync<HgTrigger>(folderId, id);
                // The mapped info of the removed trigger is reused for the event Key and as
                // BeforeData, since no after state exists.
                var deletedItemInfo = Mapper.Map<HgTriggerInfo>(hgTrigger);

                // Unlike Post and Put, only the trigger type is listed and no related controller
                // link is attached.
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId, new ObjectModEventData { ClientDeviceId = ClientDeviceId, CommonName = hgTrigger.CommonName, Action = "DELETE", Href = Request.RequestUri.AbsolutePath, Key = deletedItemInfo.Key, Types = new[] { hgTrigger.GetType().Name },
                    User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" }, BeforeData = deletedItemInfo }.ToBsonDocument(), true, false, hgTrigger.AsObjectLink(hgTrigger.GetType().Name), repo.CurrentUser.AsObjectLink("User"));
                return Ok();
            }
            catch (KeepException x)
            {
                // Every Keep error, including not-found, becomes 400 here; other exceptions are
                // not caught and reach the Web API pipeline.
                Serilog.Log.Error(x, "Unexpected error in DELETE for HgTrigger ({folderId}) KeepError {error} Message {message}", folderId, x.Error, x.Message);
                return BadRequest(x.Message);
            }
        }
    }
}
