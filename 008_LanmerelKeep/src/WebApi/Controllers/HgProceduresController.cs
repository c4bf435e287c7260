/*
 * Serves REST endpoints for HgProcedure items nested under a controller inside a folder, building
 * on the shared repository, mapper and message service of BaseCrudController. Reads go through
 * controller-scoped repository queries and are mapped to HgProcedureInfo. POST, PUT and DELETE
 * first change the stored item through the repository. They then publish an object-modification
 * event through EventMessageController.PublishEventAsync, carrying the acting user, the affected
 * object and before or after data. Error handling differs by endpoint: the reads and writes map
 * KeepException to 404 or 400 and other exceptions to 500, while DELETE catches only KeepException
 * and always answers 400.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Serilog;
using System;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// HG controller procedures
    /// </summary>
    [RoutePrefix("api/f/{folderId}/controllers/{controllerId}/procedures")]
    public class HgProceduresController : BaseCrudController<HgProcedure, HgProcedureInfo>
    {
        /// <summary>
        /// HgProceduresController public constructor
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="mapper"></param>
        /// <param name="messageService"></param>
        public HgProceduresController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService) { }

        /// <summary>
        /// HG controller procedures collection endpoint
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="controllerId"></param>
        /// <returns>An HTTP response including status code and content body</returns>
        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId, [FromUri]string controllerId)
        {
            try
            {
                // Repository is awaited inside the try, so a failure to obtain it goes through the
                // same KeepException and Exception handlers as the query.
                var repo = await Repository;
                // Both the folder id and the controller id are passed to the repository, so the
                // query is scoped by both route values and not only by the folder.
                var items = await repo.GetForControllerAsync<HgProcedure>(folderId, controllerId);

                // The whole result set is mapped in one call to an enumerable of HgProcedureInfo,
                // so an empty result is returned as 200 with an empty list.
                return Ok(Mapper.Map<System.Collections.Generic.IEnumerable<HgProcedureInfo>>(items));
            }
            catch (KeepException e)
            {
                // Only the ObjectNotFound error code becomes a 404; any other KeepException falls
                // through to the logged 400 below.
                if (e.Error == DomainModel.KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                // The error code and message are written as structured Serilog properties before
                // the message is echoed to the client as a 400.
                Log.Error(e, "Unexpected KeepException {error}. {message}", e.Error, e.Message);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                Log.Error(e, "Unxpected exception");

                // Any exception other than KeepException is logged and returned as a 500 that
                // carries the exception.
                return InternalServerError(e);
            }

        }
        /// <summary>
        /// HG controller procedure instance endpoint
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="controllerId"></param>
        /// <param name="id"></param>
        /// <returns>An HTTP response including status code and content body</returns>
        [Route("{id}", Name ="getProcedure")]
        [HttpGet]
        public async Task<IHttpActionResult> GetById([FromUri]string folderId, [FromUri]string controllerId, [FromUri]string id)
        {
            try
            {
                var repo = await Repository;
                // A missing procedure is expected to surface as a KeepException from the
                // repository, which the handler below turns into a 404.
                var item = await repo.GetForControllerByIdAsync<HgProcedure>(folderId, controllerId, id);

                return Ok(Mapper.Map<HgProcedureInfo>(item));
            }
            catch (KeepException e)
            {
                if (e.Error == DomainModel.KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                Log.Error(e, "Unexpected KeepException {error}. {message}", e.Error, e.Message);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                Log.Error(e, "Unxpected exception");

                return InternalServerError(e);
            }

        }

        /// <summary>
        /// HG controller procedure POST endpoint
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="controllerId"></param>
        /// <param name="itemInfo"></param>
        /// <returns>An HTTP response including status code and content body</returns>
        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri]string folderId, [FromUri]string controllerId, [FromBody] HgProcedureInfo itemInfo)
        {
            try
            {
                var repo = await Repository;
                // The incoming info is mapped to a new domain object before storage; this same
                // object is read again later for CommonName, its type name and Id.
                var item = Mapper.Map<HgProcedure>(itemInfo);
                // AddToControllerAsync returns a pair: Item1 is the parent controller, mapped
                // below for the event link, and Item2 is the stored procedure, used as AfterData.
                var newItem = await repo.AddToControllerAsync(folderId, controllerId, item);
                // The mapped controller supplies the CommonName, Href and Key for the event's
                // RelatedObjects entry with relation "Controller".
                var controllerInfo = Mapper.Map<ControllerInfo>(newItem.Item1);

                // The event is published only after the add has returned. Its Key comes from the
                // request body's itemInfo.Key, and Types lists both the procedure's runtime type
                // name and Controller.
                await EventMessageController.PublishEventAsync(this.Mapper,
                    repo,
                    MessageService,
                    folderId,
                    WebApiAppKey,
                    ObjectModMoniker,
                    DateTime.UtcNow,
                    ClientDeviceId,
                    new ObjectModEventData()
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = item.CommonName,
                        Action = "POST",
                        Href = base.Request.RequestUri.AbsolutePath,
                        Key = itemInfo.Key,
                        Types = new[] { item.GetType().Name, typeof(DomainModel.Controller).Name },
                        RelatedObjects = new[]
                        {
                            new ObjectLinkItem(){ CommonName = controllerInfo.CommonName, Href = controllerInfo.Href, LinkedObjectKey = controllerInfo.Key, Relation ="Controller" }
                        },
                        User = new ObjectLinkItem() { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                        AfterData = Mapper.Map<HgProcedureInfo>(newItem.Item2)
                    }.ToBsonDocument(),
                    true,
                    false,
                    item.AsObjectLink(item.GetType().Name),
                    repo.CurrentUser.AsObjectLink("User"));

                // The named route "getProcedure" on GetById builds the Location header from
                // folderId, controllerId and item.Id, which is read after the add. The response
                // body maps item, not newItem.Item2.
                return CreatedAtRoute("getProcedure", new { folderId, controllerId, id = item.Id.ToString() }, Mapper.Map<HgProcedureInfo>(item));
            }
            catch (KeepException e)
            {
                if (e.Error == DomainModel.KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                Log.Error(e, "Unexpected KeepException {error}. {message}", e.Error, e.Message);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                Log.Error(e, "Unxpected exception");

                return InternalServerError(e);
            }
        }

        /// <summary>
        /// HG controller procedure PUT endpoint
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="controllerId"></param>
        /// <param name="id"></param>
        /// <param name="itemInfo"></param>
        /// <returns>An HTTP response including status code and content body</returns>
        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri]string folderId, [FromUri]string controllerId, [FromUri]string id, [FromBody] HgProcedureInfo itemInfo)
        {
            try
            {
                var repo = await Repository;

                // The stored procedure is loaded with the "Update" argument, and AutoMapper's
                // Map(source, destination) overlays the request body onto it. Members that the
                // mapping does not set keep their stored values.
                var item = Mapper.Map(itemInfo, await repo.SingleByIdAsync<HgProcedure>(id.AsObjectId(), "Update"));

                // The id from the URL overwrites any id taken from the body, so the route, not the
                // payload, decides which record is updated.
                item.Id = id.AsObjectId();
                // InFolderId is not part of the procedureInfo so the folder id needs to be part of the PUT url
                item.InFolderId = folderId.AsObjectId();

                // The controller is fetched only to fill the event's related-object link;
                // controllerId is not otherwise used by the update.
                var controller = await repo.SingleByIdAsync<DomainModel.Controller>(controllerId.AsObjectId());
                var controllerInfo = Mapper.Map<ControllerInfo>(controller);

                // UpdateAsync also returns a pair, and its Item2 becomes the event's AfterData.
                // The event Key is the route id rather than a value from the body.
                var newItem = await repo.UpdateAsync(item);

                await EventMessageController.PublishEventAsync(this.Mapper,
                    repo,
                    MessageService,
                    folderId,
                    WebApiAppKey,
                    ObjectModMoniker,
                    DateTime.UtcNow,
                    ClientDeviceId,
                    new ObjectModEventData()
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = item.CommonName,
                        Action = "PUT",
                        Href = base.Request.RequestUri.AbsolutePath,
                        Key = id,
                        Types = new[] { item.GetType().Name, typeof(DomainModel.Controller).Name },
                        RelatedObjects = new[]
                        {
                            new ObjectLinkItem(){ CommonName = controllerInfo.CommonName, Href = controllerInfo.Href, LinkedObjectKey = controllerInfo.Key, Relation ="Controller" }
                        },
                        User = new ObjectLinkItem() { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                        AfterData = Mapper.Map<HgProcedureInfo>(newItem.Item2)
                    }.ToBsonDocument(),
                    true,
                    false,
                    item.AsObjectLink(item.GetType().Name),
                    repo.CurrentUser.AsObjectLink("User"));

                // A successful PUT answers 200 with no body, unlike POST, which returns 201 with
                // the created item.
                return Ok();
            }
            catch (KeepException e)
            {
                if (e.Error == DomainModel.KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                Log.Error(e, "Unexpected KeepException {error}. {message}", e.Error, e.Message);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                Log.Error(e, "Unxpected exception");
                return InternalServerError(e);
            }
        }

        /// <summary>
        /// HG controller procedure DELETE endpoint
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="controllerId"></param>
        /// <param name="id"></param>
        /// <returns>An HTTP response including status code and content body</returns>
        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri]string controllerId, [FromUri]string id)
        {
            try
            {
                var repo = await Repository;
                // The delete is keyed by folderId and id only, with false as the third argument;
                // controllerId is not passed. The deleted item is returned and used for the event.
                var item = await repo.DeleteAsync<HgProcedure>(folderId, id, false);

                // The deleted item is mapped before publishing so the event carries it as
                // BeforeData and its Key. This event has no AfterData and no RelatedObjects, and
                // Types lists only the procedure's type.
                var itemInfo = Mapper.Map<HgProcedureInfo>(item);
                await EventMessageController.PublishEventAsync(this.Mapper,
                    repo,
                    MessageService,
                    folderId,
                    WebApiAppKey,
                    ObjectModMoniker,
                    DateTime.UtcNow,
                    ClientDeviceId,
                    new ObjectModEventData()
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = item.CommonName,
                        Action = "DELETE",
                        Href = base.Request.RequestUri.AbsolutePath,
                        Key = itemInfo.Key,
                        Types = new[] { item.GetType().Name },
                        User = new ObjectLinkItem() { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                        BeforeData = itemInfo
                    }.ToBsonDocument(),
                    true,
                    false,
                    item.AsObjectLink(item.GetType().Name),
                    repo.CurrentUser.AsObjectLink("User"));

                return Ok();

            }
            catch (KeepException e)
            {
                // This is the only handler here, so a KeepException of any code, including
                // ObjectNotFound, becomes a 400. Other exceptions are not caught by this method.
                Log.Error(e, "Unexpected error in DELETE for HgProcedureController ({folderId}) KeepError {error} Message {message}", folderId, e.Error, e.Message);
                return BadRequest(e.Message);
            }
        }
    }
}
