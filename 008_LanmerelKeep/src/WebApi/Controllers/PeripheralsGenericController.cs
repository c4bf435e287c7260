/*
 * Handles reading, updating, deleting, adding and status changes for single peripherals in a
 * folder. Each peripheral is tied to a controller, a downstream and optionally a reader through
 * named ObjectLinks. Reads and the top-level list go to the base CRUD helpers. Update and delete
 * first resolve the peripheral's Controller and Downstream links, plus an optional Reader link,
 * from the repository. Update then passes them to PutItem, and delete attaches them to an
 * ObjectMod audit event after deleting. Adding to a reader goes through the repository and then
 * publishes a POST event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/peripherals")]
    public class PeripheralsGenericController : BaseCrudController<Peripheral, PeripheralInfo>
    {
        public PeripheralsGenericController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService)
        {
        }

        /// <summary>
        /// List all top level peripherals on the Folder
        /// </summary>
        [Route, HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId)
        {
            // Passes true as the second GetItems argument, while the reader, input and output
            // listings in PeripheralsController pass false together with a type filter.
            return await GetItems(folderId, true);
        }

        /// <summary>
        /// Shares its template with Put and Delete below and is told apart from them only by HTTP
        /// method.
        /// </summary>
        [Route("{id}", Name = "getPeripheral"), HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId, [FromUri]string id)
        {
            return await GetItem(folderId, id);
        }

        [Route("{id}"), HttpPut]
        public async Task<IHttpActionResult> Put([FromUri]string folderId, [FromUri]string id, [FromBody]DorveviaPeripheralInfo item)
        {
            try
            {
                var repo = await Repository;

                // The peripheral is requested with "Update" and its linked objects with "Read".
                // The stored peripheral must carry exactly one Controller link and one Downstream
                // link; otherwise Single throws InvalidOperationException, which the KeepException
                // handler does not catch.
                var peripheralToUpdate = await repo.SingleByIdAsync<DorveviaPeripheral>(id.AsObjectId(), "Update");
                var controller = await repo.SingleByIdAsync<DorveviaController>(
                    peripheralToUpdate.ObjectLinks.Single(x => x.Relation == "Controller").LinkedObjectId, "Read");
                var downstream = await repo.SingleByIdAsync<DorveviaDownstream>(
                    peripheralToUpdate.ObjectLinks.Single(x => x.Relation == "Downstream").LinkedObjectId, "Read");

                // Reader is optional: SingleOrDefault yields null when there is no Reader link, so
                // the id is a nullable ObjectId; two Reader links would still throw.
                ObjectId? editableReaderId = peripheralToUpdate.ObjectLinks.SingleOrDefault(x => x.Relation == "Reader")?.LinkedObjectId;

                // The links handed to PutItem are rebuilt from the stored peripheral's relations,
                // not read from the request body.
                var links = new List<ObjectLink> { controller.AsObjectLink("Controller"), downstream.AsObjectLink("Downstream") };

                // A Reader link is added only when the stored peripheral already has one, and only
                // after that reader has been loaded.
                if (editableReaderId != null)
                {
                    var editableReader = await repo.SingleByIdAsync<DorveviaReader>((ObjectId)editableReaderId, "Read");
                    links.Add(editableReader.AsObjectLink("Reader"));
                }
                
                return await PutItem(folderId, id, item, repo, links.ToArray());
            }
            catch (KeepException e)
            {
                // A KeepException marked ObjectNotFound becomes 404; every other KeepException is
                // logged and returned as 400 with its message.
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                Log.Error(e, "Unexpected exception on PUT of PeripheralsController. folder {folderId} peripheral {id}", folderId, id);

                return BadRequest(e.Message);
            }
        }

        [Route("{id}"), HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri]string folderId, [FromUri]string id)
        {
            try
            {
                var repo = await Repository;

                // The peripheral and its Controller and Downstream objects are loaded before the
                // delete, so the event below can still use the peripheral's name, its type, a
                // mapped BeforeData snapshot and links to all three.
                var peripheral = await repo.SingleByIdAsync<DorveviaPeripheral>(id.AsObjectId(), "Update");
                var controller = await repo.SingleByIdAsync<DorveviaController>(
                    peripheral.ObjectLinks.Single(x => x.Relation == "Controller").LinkedObjectId, "Read");
                var downstream = await repo.SingleByIdAsync<DorveviaDownstream>(
                    peripheral.ObjectLinks.Single(x => x.Relation == "Downstream").LinkedObjectId, "Read");

                // Deletion is done by the repository by folder and id; the objects loaded above
                // are used only for the event.
                await repo.DeleteDorveviaPeripheralAsync(folderId, id);

                // Publishes an ObjectMod DELETE event dated now in UTC, keyed by the peripheral
                // id, with the request path as Href. Each related object is linked with its
                // runtime type name as the relation. This call has no try of its own, so a
                // KeepException raised while publishing becomes a 400 response although the delete
                // has already run.
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                                                               new ObjectModEventData
                                                               {
                                                                   ClientDeviceId = ClientDeviceId,
                                                                   CommonName = peripheral.CommonName,
                                                                   Action = "DELETE",
                                                                   Href = Request.RequestUri.AbsolutePath,
                                                                   Key = id,
                                                                   Types = new[] {peripheral.GetType().Name},
                                                                   User = new ObjectLinkItem
                                                                       {
                                                                           CommonName = repo.CurrentUser.CommonName,
                                                                           LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                                                           Relation = "User"
                                                                       },
                                                                   BeforeData = Mapper.Map<DorveviaPeripheralInfo>(peripheral)
                                                               }.ToBsonDocument(), true, false,
                                                                peripheral.AsObjectLink(peripheral.GetType().Name), repo.CurrentUser.AsObjectLink("User"),
                                                               controller.AsObjectLink(controller.GetType().Name), downstream.AsObjectLink(downstream.GetType().Name));

                return Ok();
            }
            catch (KeepException e)
            {
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                Log.Error(e, "Unexpected exception on PUT of PeripheralsController. folder {folderId} peripheral {id}", folderId, id);

                return BadRequest(e.Message);
            }
        }

        /// <summary>
        /// Creates a new peripheral of type item and adds it to the specified controller's reader. Tries to automatically map the reader and controller's downtreams; you should only need to specify 
        /// addr, name, and type on the item
        /// </summary>
        [Route("{id}/{connection:regex(rex|contact|strike|slave)}"), HttpPost]
        public async Task<IHttpActionResult> AddPeripheralToReader([FromUri]string folderId, [FromUri]string id, [FromUri]string connection, [FromBody]DorveviaPeripheralInfo item)
        {
            // The route regex only matches the connection values rex, contact, strike or slave, so
            // any other value never reaches this action.
            try
            {
                var repo = await Repository;
                var dorveviaPeripheral = Mapper.Map<DorveviaPeripheral>(item);
                // The repository receives the mapped request, the reader id and the connection,
                // and returns the peripheral used from here on; its Id and data feed both the
                // event and the response.
                dorveviaPeripheral = await repo.AddDorveviaPeripheralToReaderAsync(folderId, id, connection, dorveviaPeripheral);
                // item is replaced by a mapping of the returned peripheral, so the event's
                // CommonName and AfterData reflect what the repository returned, not what the
                // client sent.
                item = Mapper.Map<DorveviaPeripheralInfo>(dorveviaPeripheral);

                // Audit publishing has its own try: any exception here is only logged, and the
                // request still returns 200 because the peripheral has already been added.
                try
                {
                    // In this route id is the reader's id; the reader must have exactly one
                    // Downstream link and one Controller link for Single to succeed.
                    var editableReader = await repo.SingleByIdAsync<DorveviaReader>(id.AsObjectId(), "Read");
                    var downstream = await repo.SingleByIdAsync<DorveviaDownstream>(
                        editableReader.ObjectLinks.Single(x => x.Relation == "Downstream").LinkedObjectId, "Read");
                    var controller = await repo.SingleByIdAsync<DorveviaController>(
                        editableReader.ObjectLinks.Single(x => x.Relation == "Controller").LinkedObjectId, "Read");

                    // The ObjectMod POST event carries the new peripheral's id as Key and the
                    // remapped item as AfterData, and links the controller, downstream, reader,
                    // peripheral and current user.
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                                                                   new ObjectModEventData
                                                                   {
                                                                       ClientDeviceId = ClientDeviceId,
                                                                       CommonName = item.CommonName,
                                                                       Action = "POST",
                                                                       Key = dorveviaPeripheral.Id.ToString(),
                                                                       Href = Request.RequestUri.AbsolutePath,
                                                                       Types = new[] {dorveviaPeripheral.GetType().Name},
                                                                       User =
                                                                           new ObjectLinkItem
                                                                           {
                                                                               CommonName = repo.CurrentUser.CommonName,
                                                                               LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                                                               Relation = "User"
                                                                           },
                                                                       AfterData = item
                                                                   }.ToBsonDocument(), true, false,
                                                                   controller.AsObjectLink(controller.GetType().Name), downstream.AsObjectLink(downstream.GetType().Name),
                                                                   editableReader.AsObjectLink(editableReader.GetType().Name), dorveviaPeripheral.AsObjectLink(editableReader.GetType().Name),
                                                                    repo.CurrentUser.AsObjectLink("User"));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to publish audit event from PostItem. {message}", ex.Message);
                }

                // The result is mapped again from dorveviaPeripheral and matches item.
                return Ok(Mapper.Map<DorveviaPeripheralInfo>(dorveviaPeripheral));
            }
            catch (KeepException e)
            {
                // A KeepException from adding the peripheral is logged and returned as 400; this
                // action has no separate 404 case.
                Log.Error(e, 
                          "Unexpected error in AddPeripheralToReader.Post  KeepError {error} Message {message}", folderId, e.Error, e.Message);
                return BadRequest(e.Message);
            }
        }

        /// <summary>
        /// Searches the specified reader's controller for the reader's downstream connection and down for a child peripheral with the specified address. Only checks one layer deep.
        /// </summary>
        [Route("{id}/{connection:regex(rex|contact|strike|slave)}"), HttpGet]
        public async Task<IHttpActionResult> GetPeripheralForReader([FromUri]string folderId, [FromUri]string id, [FromUri]string connection)
        {
            try
            {
                // The repository does the whole search for the child peripheral on the reader's
                // connection; this action only maps the result and translates errors.
                var device = await (await Repository).GetDorveviaPeripheralForReaderAsync(folderId, id, connection);
                return Ok(Mapper.Map<DorveviaPeripheralInfo>(device));
            }
            catch (KeepException e)
            {
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                Log.Error(e,
                          "Unexpected error in GetPeripheralForReader KeepError {error} Message {message}", folderId, e.Error, e.Message);
                return BadRequest(e.Message);
            }
        }

        [Route("{id}/status"), HttpPut]
        public async Task<IHttpActionResult> UpdatePeripheralStatus([FromUri] string folderId, [FromUri] string id, [FromBody] PeripheralStatusItem statusItem)
        {
            try
            {
                // The status body is mapped to the domain PeripheralStatus before the repository
                // applies it; success returns 200 with no body.
                await (await Repository).UpdatePeripheralStatusAsync(folderId, id, Mapper.Map<PeripheralStatus>(statusItem));
                return Ok();
            }
            catch (KeepException e)
            {
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                // Unlike the other actions in this controller, errors other than ObjectNotFound
                // are returned as 400 here without being logged.
                return BadRequest(e.Message);
            }
        }
    }
}
