/*
 * Exposes REST endpoints for elevator access levels within a folder. The plain create, read,
 * update and delete routes pass straight through to the inherited BaseCrudController helpers. The
 * two floorschedules routes attach or detach a Schedule on an access level through the repository
 * directly. Both follow the same order: read the current level, change the link, then publish an
 * object-modification event that carries mapped before and after snapshots. Any exception becomes
 * a 400 response carrying the exception message. Repository, Mapper, MessageService,
 * ClientDeviceId, WebApiAppKey and ObjectModMoniker are members inherited from the base
 * controller.
 */
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// The folderId segment in the prefix binds to the folderId parameter of every action, so all
    /// routes here are scoped to one folder.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/elevatoraccesslevels")]
    public class ElevatorAccessLevelSchedulesController : BaseCrudController<ElevatorAccessLevel, ElevatorAccessLevelInfo>
    {
        /// <summary>
        /// All three dependencies go to the base controller, which supplies the repository, mapper
        /// and message service used by the actions below.
        /// </summary>
        public ElevatorAccessLevelSchedulesController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService)
            :base(factory, mapper, messageService)
        { }

        [Route("")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            // Listing, filtering and error handling are left entirely to the inherited GetItems
            // helper.
            return await GetItems(folderId);
        }

        /// <summary>
        /// The route name given here is the string passed to PostItem in the Post action, so the
        /// two must be kept identical.
        /// </summary>
        [Route("{id}", Name = "getElevatorAccessLevel")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            return await GetItem(folderId, id);
        }
        [Route("")]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] ElevatorAccessLevelInfo item)
        {
            // PostItem receives the route name above so it can point the created response at this
            // controller's single-item GET route.
            return await PostItem("getElevatorAccessLevel", folderId, item);
        }
        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] ElevatorAccessLevelInfo item)
        {
            // The id from the route and the body item are both handed to PutItem, which decides
            // how they are reconciled.
            return await PutItem(folderId, id, item);
        }

        /// <summary>
        /// Delete the elevator access level.
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            // Deletion and its response are handled wholly by the inherited DeleteItem helper.
            return await DeleteItem(folderId, id);
        }

        /// <summary>
        /// Add a schedule and set swipe and exit floors for the elevator access level.
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="id">Elevator Access Level Id.</param>
        /// <param name="scheduleId">Schedule to be added to the elevator access level.</param>
        /// <param name="floors">Elevator floor meta information for the given schedule.</param>
        /// <returns></returns>
        [Route("{id}/floorschedules/{scheduleId}")]
        [HttpPut]
        public async Task<IHttpActionResult> AddSchedule([FromUri] string folderId, [FromUri] string id, [FromUri] string scheduleId, [FromBody] ElevatorFloorsMeta floors)
        {
            // Everything from the repository call to publishing the event sits in one try, so a
            // failure at any step returns 400 instead of 200.
            try
            {
                var repository = await Repository;

                // The level is read before the link changes so that BeforeData in the event
                // reflects its state prior to this request.
                var existing = await repository.SingleByIdAsync<ElevatorAccessLevel>(id.AsObjectId(), "Update");
                // The floor meta body is serialized to a BSON document and stored with the
                // Schedule link; Item1 of the returned tuple is used below as the updated level.
                var results = await repository.AddLinkedObjectAsync<ElevatorAccessLevel, Schedule>(folderId, id, "Schedule", scheduleId, false, floors.ToBsonDocument(), false);
                // The event is linked to the access level, under its runtime type name, and to the
                // current user under the relation "User".
                var linked = new[] { existing.AsObjectLink(existing.GetType().Name), repository.CurrentUser.AsObjectLink("User") };

                // BeforeData comes from the record read earlier and AfterData from the repository
                // result, so a consumer can compare the two mapped snapshots.
                await Lanmerel.Keep.WebApi.Controllers.EventMessageController.PublishEventAsync(Mapper, repository, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                    new ObjectModEventData()
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = existing.CommonName,
                        Action = "PUT",
                        Key = id,
                        Href = Request.RequestUri.AbsolutePath,
                        Types = new[] { existing.GetType().Name },
                        User = new ObjectLinkItem() { CommonName = repository.CurrentUser.CommonName, LinkedObjectKey = repository.CurrentUser.Id.ToString(), Relation = "User" },
                        BeforeData = Mapper.Map<ElevatorAccessLevelInfo>(existing),
                        AfterData = Mapper.Map<ElevatorAccessLevelInfo>(results.Item1)
                    }.ToBsonDocument(), true, false, linked.ToArray());

                // A successful call returns 200 with no body; the updated level is only delivered
                // inside the published event.
                return Ok();
            }
            catch (KeepException kerr)
            {
                // Domain errors are logged with their KeepError code, and the message is returned
                // as the 400 body.
                Log.Error(kerr, "Unexpected Domain Error in AddScheduleToElevatorAccessLevel({folderId},{id}, {scheduleId}) KeepError {error} Message {message}", folderId, id, scheduleId, kerr.Error, kerr.Message);
                return BadRequest(kerr.Message);
            }
            catch (Exception err)
            {
                // Any other exception is also turned into a 400 that carries its raw message.
                Log.Error(err, "Unexpected Domain Error in AddScheduleToElevatorAccessLevel({folderId},{id}, {scheduleId})  Message {message}", folderId, id, scheduleId, err.Message);
                return BadRequest(err.Message);
            }
        }

        /// <summary>
        /// Removes a schedule and its swipe and exit floors for the elevator access level.
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="id">Elevator Access Level Id.</param>
        /// <param name="scheduleId">Schedule to be removed from the elevator access level.</param>
        /// <returns></returns>
        [Route("{id}/floorschedules/{scheduleId}")]
        [HttpDelete]
        public async Task<IHttpActionResult> RemoveSchedule([FromUri] string folderId, [FromUri] string id, [FromUri] string scheduleId)
        {
            // The same single try wraps the read, the unlink and the event, so a failure at any of
            // them yields 400.
            try
            {
                var repository = await Repository;

                // The current level is read first so the event's BeforeData still shows the link
                // that is about to be removed.
                var existing = await repository.SingleByIdAsync<ElevatorAccessLevel>(id.AsObjectId(), "Update");
                // No floor data is passed when unlinking; Item1 of the returned tuple supplies the
                // level for AfterData.
                var results = await repository.RemoveLinkedObjectAsync<ElevatorAccessLevel, Schedule>(folderId, id, "Schedule", scheduleId, false);
                // The event links are built the same way as when adding: the level under its type
                // name, plus the current user.
                var linked = new[] { existing.AsObjectLink(existing.GetType().Name), repository.CurrentUser.AsObjectLink("User") };

                // The published payload has the same shape as in AddSchedule, with before and
                // after mappings of the access level.
                await Lanmerel.Keep.WebApi.Controllers.EventMessageController.PublishEventAsync(Mapper, repository, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                    new ObjectModEventData()
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = existing.CommonName,
                        Action = "PUT",
                        Key = id,
                        Href = Request.RequestUri.AbsolutePath,
                        Types = new[] { existing.GetType().Name },
                        User = new ObjectLinkItem() { CommonName = repository.CurrentUser.CommonName, LinkedObjectKey = repository.CurrentUser.Id.ToString(), Relation = "User" },
                        BeforeData = Mapper.Map<ElevatorAccessLevelInfo>(existing),
                        AfterData = Mapper.Map<ElevatorAccessLevelInfo>(results.Item1)
                    }.ToBsonDocument(), true, false, linked.ToArray());

                // Success returns 200 with no body.
                return Ok();
            }
            catch (KeepException kerr)
            {
                // KeepException is caught before the general handler so its KeepError code can be
                // logged.
                Log.Error(kerr, "Unexpected Domain Error in AddScheduleToElevatorAccessLevel({folderId},{id}, {scheduleId}) KeepError {error} Message {message}", folderId, id, scheduleId, kerr.Error, kerr.Message);
                return BadRequest(kerr.Message);
            }
            catch (Exception err)
            {
                // Every other exception is logged and returned as a 400 with its message.
                Log.Error(err, "Unexpected Domain Error in AddScheduleToElevatorAccessLevel({folderId},{id}, {scheduleId})  Message {message}", folderId, id, scheduleId, err.Message);
                return BadRequest(err.Message);
            }
        }
    }
}
