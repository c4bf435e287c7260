/*
 * Serves HTTP endpoints for downstream objects that sit under a folder and a parent controller.
 * The endpoints cover listing, reading, creating, replacing, deleting and renaming them, plus
 * their version, status, peripherals, connections, notes, monikers and tags. Each action awaits
 * the base class's Repository task once, makes one or a few repository calls, and maps domain
 * objects to Info types through AutoMapper. Most changing actions then publish an
 * object-modification event through EventMessageController.PublishEventAsync, carrying before and
 * after data, type names, the current user and object links. A KeepException becomes 400, 404 or
 * 409 depending on the action. Some actions wrap publishing in its own try so that a failed event
 * is only logged, while others let it reach the outer handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Net.Http;
using System.Net;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using AutoMapper;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Every route below is nested under this prefix, so folderId and the parent controller id are
    /// always part of the URL. Actions that declare no id parameter still need it present to match.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/controllers/{id}/downstream")]
    public class DownstreamController : RepositoryController
    {
        /// <summary>
        /// Hands the repository factory, mapper and message service to RepositoryController. The
        /// base class exposes the Repository, Mapper, MessageService, WebApiAppKey,
        /// ObjectModMoniker and ClientDeviceId members used throughout.
        /// </summary>
        public DownstreamController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService)
        {
        }

        /// <summary>
        /// Lists the downstream items of one controller in a folder and maps them to
        /// DownstreamInfo. Any KeepException is logged and returned as 400 with its message.
        /// </summary>
        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            try
            {
                // Repository is a task, so it is awaited once here and the resolved repository is
                // reused for the later call.
                var repo = await Repository.ConfigureAwait(false);

                // The repository filters by both folderId and the parent controller id taken from
                // the route.
                var downstreamItems = await repo.GetDownstreamForController(folderId, id).ConfigureAwait(false);

                // AutoMapper maps the whole domain sequence to an enumerable of DownstreamInfo in
                // one call, so no per-item loop is needed.
                return Ok(Mapper.Map<IEnumerable<DownstreamInfo>>(downstreamItems));
            }
            catch (KeepException ex)
            {
                // The KeepException's Error code and message are both recorded before the request
                // is answered.
                Log.Error(ex, "Unexpected KeepException {error}. {message}", ex.Error, ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Renames a downstream object. The repository returns a pair: Item1 is the object before
        /// the rename and Item2 the object after it, and these become the event's before and after
        /// data. Only folderId and downstreamId reach the repository.
        /// </summary>
        [Route("{downstreamId}/commonname")]
        [HttpPut]
        public async Task<IHttpActionResult> SetCommonName([FromBody]string commonName, [FromUri]string folderId = null, [FromUri]string id = null, [FromUri]string downstreamId = null)
        {
            try
            {
                // Resolving the repository is inside the outer try, so a KeepException raised
                // while it resolves is answered as 400.
                var repo = await Repository.ConfigureAwait(false);
                // A KeepException from the rename skips publishing and becomes 400 in the outer
                // handler.
                var  result = await repo.UpdateCommonName(folderId, downstreamId, commonName).ConfigureAwait(false);
                // The rename is already stored at this point, so any exception from building or
                // publishing the event is only logged and the caller still gets 200.
                try
                {
                    // The runtime type name of the renamed object is used, so a derived type is
                    // reported by its own name.
                    var types = new[] { result.Item2.GetType().Name };
                    // Links tie the event to the renamed object, using its type name as the
                    // relation, and to the current user under the "User" relation.
                    var relatedObjects = new ObjectLink[]
                    {
                        result.Item2.AsObjectLink(result.Item2.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    };

                    // The event data object is serialized with ToBsonDocument before being handed
                    // to the publisher, which also receives the folder, app key, moniker,
                    // timestamp and client device id.
                    await EventMessageController.PublishEventAsync(
                        Mapper,
                        repo,
                        MessageService,
                        folderId,
                        WebApiAppKey,
                        ObjectModMoniker, DateTime.UtcNow,
                        ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = result.Item2.CommonName,
                            Action = "PUT",
                            Key = downstreamId,
                            Href = this.Request.RequestUri.AbsolutePath,
                            Types = types,
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            BeforeData = Mapper.Map<BaseInfo>(result.Item1),
                            AfterData = Mapper.Map<BaseInfo>(result.Item2)
                        }.ToBsonDocument(),
                        bypassPermissions: false, bypassPush: false, objectLinks: relatedObjects).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Publishing failures of any exception type land here and do not change the
                    // response.
                    Log.Error(ex, "Failed to publish audit event from Rename. {message}", ex.Message);
                }
                // The response has no body. Callers that need the new name must read the object
                // again.
                return Ok();
            }
            catch (KeepException kex)
            {
                // Only KeepException is handled here. Other exceptions thrown by the repository
                // leave the action unhandled.
                Log.Error(kex, "Unexpected error in SetCommonName.PUT.  KeepError:{keepError}", kex.Error);
                return BadRequest(kex.Message);
            }
        }


        /// <summary>
        /// Reads one downstream object of a controller. The route name "getDownstream" is what the
        /// create action uses to build its Location header.
        /// </summary>
        [Route("{downstreamId}", Name = "getDownstream")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id, [FromUri] string downstreamId)
        {
            try
            {
                // Resolving the repository can also throw a KeepException, which the handler below
                // answers as 400.
                var repo = await Repository.ConfigureAwait(false);

                // The lookup is scoped by folder, parent controller and downstream id together.
                var downstream = await repo.GetDownstreamForControllerById(folderId, id, downstreamId).ConfigureAwait(false);
                // A null result means nothing matched all three ids, and the action answers 404
                // instead of 200 with an empty body.
                if (downstream == null)
                    return NotFound();

                // Only a non-null object reaches this mapping to DownstreamInfo.
                return Ok(Mapper.Map<DownstreamInfo>(downstream));
            }
            catch (KeepException kex)
            {
                // The logged error code and message go along with the 400 response.
                Log.Error(kex, "Unexpected error in GetDownstreamForController. KeepError {error} Message {message}", kex.Error, kex.Message);
                return BadRequest(kex.Message);
            }
        }


        /// <summary>
        /// Creates a downstream object under a controller. The repository returns the parent
        /// controller as Item1 and the stored downstream as Item2. The action publishes a POST
        /// event and answers 201 with a Location built from the "getDownstream" route.
        /// </summary>
        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri]string id, [FromBody]DownstreamInfo itemInfo)
        {
            try
            {
                // The repository is awaited before the body is mapped, so a KeepException while
                // resolving it returns 400 without touching the body.
                var repo = await Repository.ConfigureAwait(false);

                // The request DTO becomes a new Downstream domain object, and that instance is
                // passed to the repository.
                var item = Mapper.Map<Downstream>(itemInfo);

                // The result pairs the parent controller with the added downstream.
                var result = await repo.AddDownstreamToControllerAsync(folderId, id, item);

                // The parent is mapped to ControllerInfo only to fill the event's related-object
                // link with its name, href and key.
                var parentInfo = Mapper.Map<ControllerInfo>(result.Item1);

                // This publish is not in its own try. A KeepException from it turns the response
                // into 400 even though the downstream has already been added.
                await EventMessageController.PublishEventAsync(
                    Mapper,
                    repo,
                    MessageService,
                    folderId,
                    WebApiAppKey,
                    ObjectModMoniker,
                    DateTime.UtcNow,
                    ClientDeviceId,
                    new ObjectModEventData
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = item.CommonName,
                        Action = "POST",
                        Href = this.Request.RequestUri.AbsolutePath,
                        Key = itemInfo.Key,
                        Types = new[] { item.GetType().Name, typeof(Controller).Name },
                        RelatedObjects = new[]
                        {
                            new ObjectLinkItem
                            {
                                // The related-object entry marks the parent with the "Controller"
                                // relation so consumers can find which controller gained a child.
                                CommonName = parentInfo.CommonName,
                                Href = parentInfo.Href,
                                LinkedObjectKey = parentInfo.Key,
                                Relation = "Controller"
                            }
                        },
                        User = new ObjectLinkItem
                        {
                            CommonName = repo.CurrentUser.CommonName,
                            LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                            Relation = "User"
                        },
                        AfterData = Mapper.Map<DownstreamInfo>(result.Item2)
                    }.ToBsonDocument(),
                    bypassPermissions: false, bypassPush: false, objectLinks: new ObjectLink[]
                    {
                        item.AsObjectLink(item.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    })
                    .ConfigureAwait(false);
                
                // The new id is read from the same item instance passed to the repository. For
                // example, folder F, controller C and a new id X produce a Location for the
                // "getDownstream" route with those three values.
                return CreatedAtRoute("getDownstream", new { folderId, id, downstreamId = item.Id.ToString() },
                    Mapper.Map<DownstreamInfo>(item));
            }
            catch (KeepException kex)
            {
                // The KeepException is logged with its error and message, and the client gets 400
                // with the message only.
                Log.Error(kex, "Unexpected KeepException in DownstreamPost KeepError {error} Message {message}", kex.Error, kex.Message);
                return BadRequest(kex.Message);
            }
        }

        /// <summary>
        /// Replaces a downstream object. The stored object is loaded with the "Update" argument and
        /// the body is mapped onto it, so members the mapping does not set keep their stored
        /// values. The route's id and folder then override anything the body carried.
        /// </summary>
        [Route("{downstreamId}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromUri] string downstreamId, [FromBody] DownstreamInfo itemInfo)
        {
            try
            {
                // Resolving the repository sits inside the try, so its exceptions reach the
                // KeepException or general handlers below.
                var repo = await Repository.ConfigureAwait(false);

                // AutoMapper's Map(source, destination) copies the DTO onto the loaded instance
                // and returns that same destination.
                var item = Mapper.Map(itemInfo, await repo.SingleByIdAsync<Downstream>(downstreamId.AsObjectId(), "Update"));

                // The id is reset from the route after mapping, so an id in the body cannot
                // redirect the replace to another object.
                item.Id = downstreamId.AsObjectId();

                // The folder is likewise taken from the route, so the body cannot move the object
                // to another folder.
                item.InFolderId = folderId.AsObjectId();

                // The result's Item1 and Item2 are the object before and after the replace, and
                // they are used as the event's before and after data.
                var result = await repo.ReplaceOneAsync(item, true);
                
                // The parent controller is read with "Read" only to describe it in the event. This
                // lookup is outside the inner try, so its failure becomes 400 after the replace
                // has been stored.
                var controllerInfo = Mapper.Map<ControllerInfo>(await repo.SingleByIdAsync<Controller>(id.AsObjectId(), "Read"));
                // Event failures from here on are logged, and the replace is still answered with
                // 200.
                try
                {
                    // The type list holds just the replaced object's runtime type name.
                    var types = new[] { item.GetType().Name };
                    var relatedObjects = new ObjectLink[]
                    {
                        item.AsObjectLink(item.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    };

                    // The event includes the parent controller as a related object, unlike the
                    // rename event.
                    await EventMessageController.PublishEventAsync(
                        Mapper,
                        repo,
                        MessageService,
                        folderId,
                        WebApiAppKey,
                        ObjectModMoniker, DateTime.UtcNow,
                        ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = item.CommonName,
                            Action = "PUT",
                            Key = downstreamId,
                            Href = this.Request.RequestUri.AbsolutePath,
                            Types = types,
                            RelatedObjects = new[]
                            {
                                new ObjectLinkItem
                                {
                                    // The controller's mapped name, href and key fill the
                                    // "Controller" link.
                                    CommonName = controllerInfo.CommonName,
                                    Href = controllerInfo.Href,
                                    LinkedObjectKey = controllerInfo.Key,
                                    Relation = "Controller"
                                }
                            },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            BeforeData = Mapper.Map<DownstreamInfo>(result.Item1),
                            AfterData = Mapper.Map<DownstreamInfo>(result.Item2)
                        }.ToBsonDocument(),
                        bypassPermissions: false, bypassPush: false, objectLinks: relatedObjects.ToArray()).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Only publishing errors reach this catch, and none of them change the 200
                    // response.
                    Log.Error(ex, "Failed to publish audit event from Downstream Put. {message}", ex.Message);
                }
                // The response carries no body.
                return Ok();
            }
            catch (KeepException kex)
            {
                // Domain errors are logged with the request body destructured through {@source}
                // and returned as 400.
                Log.Error(kex, "Unexpected Domain Error in Downstream Put<{keepType}>({folderId},{id}, {@source}) KeepError {error} Message {message}",
                    nameof(Downstream), nameof(DownstreamInfo), folderId, itemInfo, kex.Error, kex.Message);
                return BadRequest(kex.Message);
            }
            catch (Exception ex)
            {
                // This action also turns non-Keep exceptions into 400 with the exception message,
                // where most other actions here let them escape.
                Log.Error(ex, "Unexpected Exception in PutItem<{keepType}>({folderId},{id}, {@source}) Message {message}",
                    nameof(Downstream), nameof(DownstreamInfo), folderId, itemInfo, ex.Message);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Deletes a downstream object and publishes a DELETE event. The repository returns the
        /// removed object, whose mapped form becomes the event's before data and supplies its key.
        /// </summary>
        [Route("{downstreamId}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id, [FromUri] string downstreamId)
        {
            try
            {
                // The repository is awaited and reused for the delete, the controller lookup and
                // the event.
                var repo = await Repository.ConfigureAwait(false);

                // The delete is scoped by folder and downstream id. The parent controller id is
                // not passed.
                var item = await repo.DeleteObjectAsync<Downstream>(folderId, downstreamId);

                // The mapped form of the deleted object provides the event key through
                // infoItem.Key.
                var infoItem = Mapper.Map<DownstreamInfo>(item);
                // The parent is looked up after the delete. If that lookup throws a KeepException,
                // the response is 400 although the object is already gone.
                var controllerInfo = Mapper.Map<ControllerInfo>(await repo.SingleByIdAsync<Controller>(id.AsObjectId(), "Read"));
                // This publish is not wrapped separately, so its KeepException also becomes 400
                // after the delete.
                await EventMessageController.PublishEventAsync(
                    Mapper,
                    repo,
                    MessageService,
                    folderId,
                    WebApiAppKey,
                    ObjectModMoniker, DateTime.UtcNow,
                    ClientDeviceId,
                    new ObjectModEventData
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = item.CommonName,
                        Action = "DELETE",
                        Href = this.Request.RequestUri.AbsolutePath,
                        Key = infoItem.Key,
                        Types = new[] { item.GetType().Name },
                        RelatedObjects = new[]
                        {
                            new ObjectLinkItem
                            {
                                // The event records which controller lost the child through the
                                // "Controller" relation.
                                CommonName = controllerInfo.CommonName,
                                Href = controllerInfo.Href,
                                LinkedObjectKey = controllerInfo.Key,
                                Relation = "Controller"
                            }
                        },
                        User = new ObjectLinkItem
                        {
                            CommonName = repo.CurrentUser.CommonName,
                            LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                            Relation = "User"
                        },
                        BeforeData = infoItem
                    }.ToBsonDocument(),
                    bypassPermissions: false, bypassPush: false, objectLinks: new ObjectLink[]
                    {
                        item.AsObjectLink(item.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    })
                    .ConfigureAwait(false);
                // A successful delete returns 200 with no body rather than the removed object.
                return Ok();
            }
            catch (KeepException kex)
            {
                // Logs the folder, error, message and the Downstream type name before returning
                // 400.
                Log.Error(kex, "Unexpected error in DELETE for BaseCrudController ({folderId}) KeepError {error} Message {message} Type:{type}", folderId, kex.Error, kex.Message, nameof(Downstream));
                return BadRequest(kex.Message);
            }
        }

        /// <summary>
        /// Sets a downstream object's version string from the request body. No event is published.
        /// </summary>
        [Route("{downstreamId}/version")]
        [HttpPut]
        public async Task<IHttpActionResult> SetVersion([FromBody] string version, [FromUri] string folderId, [FromUri] string id, [FromUri] string downstreamId)
        {
            try
            {
                // The repository is awaited before the version call so that resolution failures
                // also become 400.
                var repo = await Repository.ConfigureAwait(false);

                // All three route ids and the version go to the repository, which does the lookup
                // and update.
                await repo.SetDownstreamVersion(folderId, id, downstreamId, version).ConfigureAwait(false);

                // Success returns 200 with no body.
                return Ok();
            }
            catch (KeepException kex)
            {
                // Only the KeepException's error code is logged. The client gets its message as
                // 400.
                Log.Error(kex, "Unexpected error in Setting Version.  KeepError:{keepError}", kex.Error);
                return BadRequest(kex.Message);
            }
        }

        /// <summary>
        /// Returns every peripheral of a downstream object by calling the generic helper with the
        /// DorveviaPeripheral base type.
        /// </summary>
        [Route("{downstreamId}/peripherals")]
        [HttpGet]
        public async Task<IHttpActionResult> GetAllPeripheralsForDownstream([FromUri] string folderId, [FromUri] string id, [FromUri] string downstreamId)
        {
            // With T as the base type, the repository query is not narrowed to a subtype.
            return await GetPeripheralsForDownstream<DorveviaPeripheral, DorveviaPeripheralInfo>(folderId, id, downstreamId).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns only readers: the same helper is called with T set to DorveviaReader and results
        /// mapped to DorveviaReaderInfo.
        /// </summary>
        [Route("{downstreamId}/readers")]
        [HttpGet]
        public async Task<IHttpActionResult> GetReadersForDownstream([FromUri] string folderId, [FromUri] string id, [FromUri] string downstreamId)
        {
            // Reader results are mapped with the reader-specific Info type.
            return await GetPeripheralsForDownstream<DorveviaReader, DorveviaReaderInfo>(folderId, id, downstreamId).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds a peripheral to a downstream object. Reader peripherals first pass a license check.
        /// The repository returns the controller, the downstream and the added peripheral as Item1
        /// to Item3.
        /// </summary>
        [Route("{downstreamId}/peripherals")]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri] string id, [FromUri] string downstreamId, [FromBody]DorveviaPeripheralInfo item)
        {
            try
            {
                // The repository is awaited once and used for the license check, the add and the
                // event.
                var repo = await Repository.ConfigureAwait(false);

                // The check depends on the runtime type of the bound body. Only a
                // DorveviaReaderInfo, or a subtype of it, triggers the license check.
                if (item is DorveviaReaderInfo)
                {
                    // Counts the DorveviaReader objects already stored in the folder's instance
                    // scope.
                    var readerCount = await repo.GetObjectCountByInstanceScopeAsync(folderId, nameof(DorveviaReader)).ConfigureAwait(false);
                    // The predicate holds only when the value it gets exceeds the current count.
                    // With 10 readers it passes for 11 and fails for 10, so adding is refused once
                    // the count reaches the limit.
                    bool hostedReader = await repo.VerifyInstanceLicense(folderId, "HostedReader", currentLimit => currentLimit > readerCount).ConfigureAwait(false);

                    // A failed license check stops before anything is mapped or stored.
                    if (!hostedReader)
                    {
                        // The refusal is a 409 with a body naming the LicenseLimitViolation error
                        // and the reader type.
                        return this.StatusCodeWithContent(System.Net.HttpStatusCode.Conflict, new { Error = "LicenseLimitViolation", Message = $"Unable to Add {nameof(DorveviaReader)}  because the license limit is reached" });
                    }
                }

                // The DTO is mapped to the domain peripheral, and that instance is what the
                // repository receives and what the response is built from.
                var peripheral = Mapper.Map<DorveviaPeripheral>(item);

                // The tuple gives the parent controller, the downstream and the stored peripheral,
                // in that order.
                var result = await repo.AddDorveviaPeripheralToDownstreamAsync(folderId, downstreamId, peripheral);

                // Each tuple member is mapped separately: the first two become related-object
                // links and the third becomes the event's after data.
                var parentInfo = Mapper.Map<ControllerInfo>(result.Item1);
                var childInfo = Mapper.Map<DownstreamInfo>(result.Item2);
                var relatedItem = Mapper.Map<PeripheralInfo>(result.Item3);
                // The peripheral is already stored, so event errors are logged and the action
                // still returns 200.
                try
                {
                    // Three type names are listed: the peripheral's, the controller's and the
                    // downstream's.
                    var types = new[] { peripheral.GetType().Name, result.Item1.GetType().Name, result.Item2.GetType().Name };
                    // The peripheral's link relation uses the request DTO's runtime type name,
                    // while the other links use domain type names.
                    var relatedObjects = new ObjectLink[]
                    {
                        result.Item1.AsObjectLink(result.Item1.GetType().Name),
                        result.Item2.AsObjectLink(result.Item2.GetType().Name),
                        peripheral.AsObjectLink(item.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    };

                    // The event key is the stored peripheral's id from Item3.
                    await EventMessageController.PublishEventAsync(
                        Mapper,
                        repo,
                        MessageService,
                        folderId,
                        WebApiAppKey,
                        ObjectModMoniker, DateTime.UtcNow,
                        ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = item.CommonName,
                            Action = "POST",
                            Key = result.Item3.Id.ToString(),
                            Href = this.Request.RequestUri.AbsolutePath,
                            Types = types,
                            RelatedObjects = new[] { parentInfo.ToObjectLinkItem(), childInfo.ToObjectLinkItem() },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            AfterData = relatedItem
                        }.ToBsonDocument(),
                        bypassPermissions: false, bypassPush: false, objectLinks: relatedObjects).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Publishing failures are logged and otherwise ignored.
                    Log.Error(ex, "Failed to publish audit event from PostItem. {message}", ex.Message);
                }
                // The response maps the instance that was passed to the repository, not Item3.
                return Ok(Mapper.Map<DorveviaPeripheralInfo>(peripheral));
            }
            catch (KeepException kex)
            {
                // The message template has two placeholders, and the first three values are
                // folderId, error and message.
                Log.Error(kex, "Unexpected error in PeripheralsController.Post  KeepError {error} Message {message}", folderId, kex.Error, kex.Message);
                return BadRequest(kex.Message);
            }
        }

        /// <summary>
        /// Shared body of the two peripheral GET routes. T picks the peripheral subtype to query
        /// and TInfo the type each result is mapped to.
        /// </summary>
        private async Task<IHttpActionResult> GetPeripheralsForDownstream<T, TInfo>(string folderId, string id, string downstreamId) where T : DorveviaPeripheral
        {
            try
            {
                // The inner await resolves the repository and the outer await runs the typed query
                // for one downstream object of one controller.
                var readers = await (await Repository).GetDorveviaPeripheralsForDownstreamAsync<T>(folderId, id, downstreamId);

                // The sequence of T is mapped to an enumerable of TInfo for the response.
                return Ok(Mapper.Map<IEnumerable<TInfo>>(readers));
            }
            catch (KeepException kex)
            {
                // Both routes share this log text. Errors are returned as 400.
                Log.Error(kex, "Unexpected error in GetReadersForDownstream.  KeepError:{keepError}", kex.Error);
                return BadRequest(kex.Message);
            }
        }

        /// <summary>
        /// Updates a downstream object's status. The body is mapped to DownstreamStatus and passed
        /// with all three route ids. No event is published.
        /// </summary>
        [Route("{downstreamId}/status")]
        [HttpPut]
        public async Task<IHttpActionResult> UpdateDownstreamStatus([FromUri] string folderId,
            [FromUri] string id, [FromUri] string downstreamId, DownstreamStatusItem statusItem)
        {
            try
            {
                // Web API binds the complex statusItem parameter from the body by default, which
                // is why it needs no [FromBody].
                await (await Repository).UpdateDownstreamStatusAsync(folderId, id, downstreamId, Mapper.Map<DownstreamStatus>(statusItem)).ConfigureAwait(false);
                 return Ok();
            }
            catch (KeepException kex)
            {
                // A missing object yields 404, and every other KeepException yields 400. Nothing
                // is logged here.
                if (kex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                     return NotFound();
                }
                // The 400 response carries the exception message.
                return BadRequest(kex.Message);
            }
        }

        /// <summary>
        /// Lists objects linked to a downstream object. The relation segment is optional and is
        /// passed to the repository as given, possibly null.
        /// </summary>
        [Route("{downstreamId}/connections/{relation?}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetConnection([FromUri] string folderId = null, [FromUri] string downstreamId = null, [FromUri] string relation = null)
        {
            try
            {
                // Links are read as KeepObject and scoped by folder and downstream id. The parent
                // controller id is not used.
                var links = await (await Repository).GetLinkedObjectsAsync<KeepObject>(folderId, downstreamId, relation);

                // Each linked object is mapped as BaseInfo regardless of its concrete type.
                return Ok(Mapper.Map<IEnumerable<BaseInfo>>(links));
            }
            catch (KeepException kex)
            {
                // ObjectNotFound maps to 404, and other domain errors map to 400.
                if (kex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else
                {
                    return BadRequest(kex.Message);
                }
            }
        }

        /// <summary>
        /// Creates a connection from a downstream object to another object. isOneToOne and
        /// relatedKey come from the query string and optional metadata arrives as raw BSON bytes in
        /// the body.
        /// </summary>
        [Route("{downstreamId}/connections/{relation}")]
        [HttpPut]
        public async Task<IHttpActionResult> PutConnection([FromUri] string relation, [FromUri] bool isOneToOne, [FromUri]string relatedKey, [FromBody] byte[] meta, [FromUri] string downstreamId, [FromUri] string folderId = null)
        {
            try
            {
                // An absent body leaves the metadata null. Otherwise the bytes are read as one
                // BSON document, and malformed bytes throw a non-Keep exception that these
                // handlers do not catch.
                BsonDocument bson = meta == null ? null : BsonSerializer.Deserialize<BsonDocument>(meta);

                var repo = await Repository.ConfigureAwait(false);
                // Item1 of the result is the downstream object after the link was added.
                var result = await repo.AddLinkedObjectAsync<Downstream, KeepObject>(folderId, downstreamId, relation, relatedKey, isOneToOne, bson).ConfigureAwait(false);

                // The after-state is mapped once and reused as the event's after data.
                var childInfo = Mapper.Map<DownstreamInfo>(result.Item1);

                // When folderId is missing, the downstream id is passed in its place. For example,
                // with no folder and downstream D, the event is published with D.
                await EventMessageController.PublishEventAsync(
                    Mapper,
                    repo,
                    MessageService,
                    folderId ?? downstreamId,
                    WebApiAppKey,
                    ObjectModMoniker, DateTime.UtcNow,
                    ClientDeviceId,
                    new ObjectModEventData
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = result.Item1.CommonName,
                        Action = "PUT",
                        Key = result.Item1.Id.ToString(),
                        Href = this.Request.RequestUri.AbsolutePath,
                        Types = new[] { result.Item1.GetType().Name },
                        User = new ObjectLinkItem
                        {
                            CommonName = repo.CurrentUser.CommonName,
                            LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                            Relation = "User"
                        },
                        AfterData = childInfo
                    }.ToBsonDocument(),
                    bypassPermissions: false, bypassPush: false, objectLinks: new ObjectLink[]
                    {
                        result.Item1.AsObjectLink(result.Item1.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    })
                    .ConfigureAwait(false);
                // The response has no body. Callers can read the links through the GET connections
                // route.
                return Ok();
            }
            catch (KeepException kex)
            {
                // ObjectNotFound becomes 404, and any other domain error becomes 400.
                if (kex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else
                {
                    return BadRequest(kex.Message);
                }
            }
        }

        /// <summary>
        /// Removes a connection, or with no relationId possibly several, from a downstream object.
        /// It publishes a PUT event with before and after states only when something was removed.
        /// </summary>
        [Route("{downstreamId}/connections/{relation}/{relationId?}")]
        [HttpDelete]
        public async Task<IHttpActionResult> DeleteConnection([FromUri] string downstreamId, [FromUri] string relation, [FromUri] string relationId = null, [FromUri] string folderId = null)
        {
            try
            {
                var repo = await Repository.ConfigureAwait(false);
                // The before-state must be read ahead of the removal. Reading it afterwards would
                // make the event's before and after data identical.
                var existing = await repo.SingleByIdAsync<Downstream>(downstreamId.AsObjectId(), "Update").ConfigureAwait(false);
                // Item1 is the object after removal and Item2 the removed links.
                var result = await repo.RemoveLinkedObjectAsync<Downstream, KeepObject>(folderId, downstreamId, relation, relationId).ConfigureAwait(false);
                // When nothing was removed, the action answers 200 without publishing, so
                // consumers see no change.
                if (!result.Item2.Any())
                {
                    return Ok();
                }
                // The snapshot taken before removal becomes the event's before data.
                var childInfo = Mapper.Map<DownstreamInfo>(existing);
                // The object returned by the removal becomes the after data.
                var childInfoAfter = Mapper.Map<DownstreamInfo>(result.Item1);
                // As in the other connection routes, a missing folderId is replaced by the
                // downstream id for publishing.
                await EventMessageController.PublishEventAsync(
                    Mapper,
                    repo,
                    MessageService,
                    folderId ?? downstreamId,
                    WebApiAppKey,
                    ObjectModMoniker, DateTime.UtcNow,
                    ClientDeviceId,
                    new ObjectModEventData
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = result.Item1.CommonName,
                        Action = "PUT",
                        Key = result.Item1.Id.ToString(),
                        Href = this.Request.RequestUri.AbsolutePath,
                        Types = new[] { result.Item1.GetType().Name },
                        User = new ObjectLinkItem
                        {
                            CommonName = repo.CurrentUser.CommonName,
                            LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                            Relation = "User"
                        },
                        BeforeData = childInfo,
                        AfterData = childInfoAfter
                    }.ToBsonDocument(),
                    bypassPermissions: false, bypassPush: false, objectLinks: new ObjectLink[]
                    {
                        result.Item1.AsObjectLink(result.Item1.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    })
                    .ConfigureAwait(false);
                // Both the no-op and changed paths return 200 with no body.
                return Ok();
            }
            catch (KeepException kex)
            {
                // ObjectNotFound gives 404, and other domain errors give 400 with the message.
                if (kex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else
                {
                    return BadRequest(kex.Message);
                }
            }
        }

        /// <summary>
        /// Adds a note to a downstream object. The server stamps its creation time and author. The
        /// repository returns the owning object and the stored note, the event is published as a
        /// POST, and the response is the owning object as BaseInfo.
        /// </summary>
        [Route("{downstreamId}/notes")]
        [HttpPost]
        public async Task<IHttpActionResult> SetNote([FromBody] NoteInfo noteInfo, [FromUri] string downstreamId, [FromUri] string folderId = null)
        {
            try
            {
                var repo = await Repository.ConfigureAwait(false);
                // The body is mapped to a Note domain object before the server-side fields are set
                // on it.
                var item = Mapper.Map<Note>(noteInfo);
                // The creation time and author are set after mapping, so any values sent in the
                // body are overwritten with UTC now and the current user.
                item.CreatedOn = DateTime.UtcNow;
                item.User = repo.CurrentUser.AsObjectLink("User");
                // Item1 is the downstream object and Item2 the stored note.
                var result = await repo.SetNoteAsync(folderId, downstreamId, item).ConfigureAwait(false);

                // The stored note, not the request, becomes the event's after data.
                var childInfo = Mapper.Map<NoteInfo>(result.Item2);

                // This publish is not wrapped separately, so its failures reach the handlers below
                // after the note is saved.
                await EventMessageController.PublishEventAsync(
                    Mapper,
                    repo,
                    MessageService,
                    folderId,
                    WebApiAppKey,
                    ObjectModMoniker,
                    DateTime.UtcNow,
                    ClientDeviceId,
                    new ObjectModEventData
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = result.Item1.CommonName,
                        Action = "POST",
                        Href = this.Request.RequestUri.AbsolutePath,
                        Key = result.Item1.Id.ToString(),
                        Types = new[] { nameof(Note), result.Item1.GetType().Name },
                        User = new ObjectLinkItem
                        {
                            CommonName = repo.CurrentUser.CommonName,
                            LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                            Relation = "User"
                        },
                        AfterData = childInfo
                    }.ToBsonDocument(),
                    bypassPermissions: false, bypassPush: false, objectLinks: new ObjectLink[]
                    {
                        result.Item1.AsObjectLink(result.Item1.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    })
                    .ConfigureAwait(false);
                // The response returns the owning object, not the note.
                return Ok(Mapper.Map<BaseInfo>(result.Item1));
            }
            catch (KeepException kex)
            {
                // Errors follow a three-way scheme: ObjectNotFound gives 404, other domain errors
                // give 400 with an Error and Message body, and anything else gives 500.
                if (kex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else
                {
                    // The error code is turned into a string so clients get a readable Error
                    // field.
                    return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = kex.Error.ToString(), Message = kex.Message });
                }
            }
            catch (Exception ex)
            {
                // For unexpected exceptions, the exception's type name and message are returned as
                // a 500 body.
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { Error = ex.GetType().Name, Message = ex.Message });
            }
        }

        /// <summary>
        /// Removes a note by key from a downstream object and publishes a DELETE event whose before
        /// data is the removed note.
        /// </summary>
        [Route("{downstreamId}/notes/{key}")]
        [HttpDelete]
        public async Task<IHttpActionResult> DeleteNote([FromUri] string key, [FromUri] string downstreamId, [FromUri] string folderId = null)
        {
            try
            {
                var repo = await Repository.ConfigureAwait(false);

                // The note key comes from the route. Item1 is the owning object and Item2 the
                // removed note.
                var result = await repo.RemoveNoteAsync(folderId, downstreamId, key).ConfigureAwait(false);

                // The removed note is mapped so the event keeps a record of what was deleted.
                var childInfo = Mapper.Map<NoteInfo>(result.Item2);

                // The event key is the owning object's id, not the note key.
                await EventMessageController.PublishEventAsync(
                    Mapper,
                    repo,
                    MessageService,
                    folderId,
                    WebApiAppKey,
                    ObjectModMoniker,
                    DateTime.UtcNow,
                    ClientDeviceId,
                    new ObjectModEventData
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = result.Item1.CommonName,
                        Action = "DELETE",
                        Href = this.Request.RequestUri.AbsolutePath,
                        Key = result.Item1.Id.ToString(),
                        Types = new[] { nameof(Note), result.Item1.GetType().Name },
                        User = new ObjectLinkItem
                        {
                            CommonName = repo.CurrentUser.CommonName,
                            LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                            Relation = "User"
                        },
                        BeforeData = childInfo
                    }.ToBsonDocument(),
                    bypassPermissions: false, bypassPush: false, objectLinks: new ObjectLink[]
                    {
                        result.Item1.AsObjectLink(result.Item1.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    })
                    .ConfigureAwait(false);
                // The response has no body.
                return Ok();
            }
            catch (KeepException kex)
            {
                if (kex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else
                {
                    // Non-ObjectNotFound domain errors return 400 with the error code as a string
                    // and the message.
                    return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = kex.Error.ToString(), Message = kex.Message });
                }
            }
            catch (Exception ex)
            {
                // Unexpected exceptions return 500 with the exception type name and message.
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { Error = ex.GetType().Name, Message = ex.Message });
            }
        }

        /// <summary>
        /// Returns the monikers stored on a downstream object. The object is read directly by id
        /// with "Read", and no folder scoping is applied.
        /// </summary>
        [Route("{downstreamId?}/monikers")]
        [HttpGet]
        public async Task<IHttpActionResult> GetMonikers([FromUri]string downstreamId, [FromUri]string folderId = null)
        {
            try
            {
                // The inner await resolves the repository and the outer await loads the object.
                var downstream = await (await Repository).SingleByIdAsync<Downstream>(downstreamId.AsObjectId(), "Read");

                // The Monikers collection is mapped to MonikerItem entries.
                return Ok(Mapper.Map<IEnumerable<MonikerItem>>(downstream.Monikers));
            }
            catch (KeepException kex)
            {
                // Only the exception itself is logged before the 400.
                Log.Error(kex, "Unexpected exception DownstreamController.GetMonikers");
                return BadRequest(kex.Message);
            }
        }

        /// <summary>
        /// Adds a moniker to a downstream object from a MonikerItem body. No event is published.
        /// </summary>
        [Route("{downstreamId}/monikers")]
        [HttpPost]
        public async Task<IHttpActionResult> SetMonikers([FromBody] MonikerItem monikerItem, [FromUri]string downstreamId, [FromUri]string folderId = null)
        {
            try
            {
                // The body is mapped to the domain Moniker before the repository call.
                var moniker = Mapper.Map<Moniker>(monikerItem);
                // The folder and downstream id scope the update.
                await (await Repository).SetMonikerAsync(folderId, downstreamId, moniker);
                return Ok();
            }
            catch (KeepException kex)
            {
                // The error code is logged and the message is returned as 400.
                Log.Error(kex, "Unexpected error in DownstreamController.SetMoniker.  KeepError:{keepError}", kex.Error);
                return BadRequest(kex.Message);
            }
        }

        /// <summary>
        /// Removes the moniker identified by namespace and nickname, both read from the query
        /// string. No event is published.
        /// </summary>
        [Route("{downstreamId}/monikers")]
        [HttpDelete]
        public async Task<IHttpActionResult> DeleteMoniker([FromUri]string @namespace, [FromUri]string nickname, [FromUri]string downstreamId, [FromUri]string folderId = null)
        {
            try
            {
                // The repository call takes both identifying parts along with the folder and
                // object ids.
                await (await Repository).RemoveMonikerAsync(folderId, downstreamId, @namespace, nickname);
                return Ok();
            }
            catch (KeepException kex)
            {
                // Domain failures are logged with their code and answered with 400.
                Log.Error(kex, "Unexpected error in DownstreamController.DeleteMoniker.  KeepError:{keepError}", kex.Error);
                return BadRequest(kex.Message);
            }
        }

        /// <summary>
        /// Removes a tag from a downstream object. Tags are lowercased first, so "Lobby" and
        /// "lobby" name the same tag. The repository returns before, after and a changed flag.
        /// </summary>
        [Route("{downstreamId}/tags/{tag}")]
        [HttpDelete]
        public async Task<IHttpActionResult> RemoveTag([FromUri] string folderId, [FromUri] string tag, [FromUri] string downstreamId)
        {
            // A missing tag is rejected before the repository is touched.
            if (tag == null) return BadRequest("Missing tag");
            // Lowercasing happens outside the try, once tag is known to be non-null.
            tag = tag.ToLower();
            try
            {
                var repo = await Repository.ConfigureAwait(false);
                // Item1 is the object before, Item2 the object after, and Item3 tells whether a
                // tag was actually removed.
                var result = await repo.RemoveTagAsync(folderId, downstreamId, tag).ConfigureAwait(false);
                // An event is published only when something changed.
                if (result.Item3)
                {
                    // Links name the object and the current user.
                    var relatedObjects = new ObjectLink[]
                    {
                        result.Item1.AsObjectLink(result.Item1.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    };

                    // The types list holds the object's runtime type name and "Tag" so consumers
                    // can tell tag edits from other changes.
                    await EventMessageController.PublishEventAsync(
                        Mapper,
                        repo,
                        MessageService,
                        folderId,
                        WebApiAppKey,
                        ObjectModMoniker, DateTime.UtcNow,
                        ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = result.Item1.CommonName,
                            Action = "PUT",
                            Key = downstreamId,
                            Href = this.Request.RequestUri.AbsolutePath,
                            Types = new[] { result.Item2.GetType().Name, "Tag" },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            BeforeData = Mapper.Map<BaseInfo>(result.Item1),
                            AfterData = Mapper.Map<BaseInfo>(result.Item2)
                        }.ToBsonDocument(),
                        bypassPermissions: false, bypassPush: false, objectLinks: relatedObjects).ConfigureAwait(false);
                    // On success the updated object is returned as DownstreamInfo.
                    return Ok(Mapper.Map<DownstreamInfo>(result.Item2));
                }
                // When the flag is false, the action answers 404 whether the tag or the object was
                // missing.
                return NotFound();
            }
            catch (KeepException kex)
            {
                // A missing object gives 404.
                if (kex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else
                {
                    // Tag actions answer other domain errors with 409 instead of 400.
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = kex.Error.ToString(), Message = kex.Message });
                }
            }
            catch (Exception ex)
            {
                // Anything else gives 500 with the exception type name and message.
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { Error = ex.GetType().Name, Message = ex.Message });
            }
        }

        /// <summary>
        /// Renames a tag on a downstream object. The old tag comes from the route and the new one
        /// from the body, and both are lowercased. An event is published only when the repository
        /// reports a change.
        /// </summary>
        [Route("{downstreamId}/tags/{tag}")]
        [HttpPut]
        public async Task<IHttpActionResult> ReplaceTag([FromUri] string folderId, [FromUri] string tag, [FromBody]string newTag, [FromUri] string downstreamId)
        {

            // Both tags must be present before anything runs.
            if (tag == null) return BadRequest("Missing Tag");
            if (newTag == null) return BadRequest("Missing new Tag");
            // Lowercasing both makes the comparison insensitive to the caller's casing, for
            // example "Lobby" to "Hall" becomes "lobby" to "hall".
            tag = tag.ToLower();
            newTag = newTag.ToLower();
            try
            {
                var repo = await Repository.ConfigureAwait(false);
                // The tuple has the same shape as in removal: before, after and a changed flag.
                var result = await repo.ReplaceTagAsync(folderId, downstreamId, tag, newTag).ConfigureAwait(false);
                // Only a real change leads to an event.
                if (result.Item3)
                {
                    var relatedObjects = new ObjectLink[]
                    {
                        result.Item1.AsObjectLink(result.Item1.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    };

                    await EventMessageController.PublishEventAsync(
                        Mapper,
                        repo,
                        MessageService,
                        folderId,
                        WebApiAppKey,
                        ObjectModMoniker, DateTime.UtcNow,
                        ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = result.Item1.CommonName,
                            Action = "PUT",
                            Key = downstreamId,
                            Href = this.Request.RequestUri.AbsolutePath,
                            Types = new[] { result.Item2.GetType().Name, "Tag" },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            BeforeData = Mapper.Map<BaseInfo>(result.Item1),
                            AfterData = Mapper.Map<BaseInfo>(result.Item2)
                        }.ToBsonDocument(),
                        bypassPermissions: false, bypassPush: false, objectLinks: relatedObjects).ConfigureAwait(false);
                    // After a change, the updated object is returned.
                    return Ok(Mapper.Map<DownstreamInfo>(result.Item2));
                }
                else if (result.Item2 != null)
                {
                    // The tag was not found but the object has been returned meaning the object was found.
                    return Ok(Mapper.Map<DownstreamInfo>(result.Item2));
                }
                // 404 is reached only when the flag is false and no object came back.
                return NotFound();
            }
            catch (KeepException kex)
            {
                if (kex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else
                {
                    // Other domain errors give 409.
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = kex.Error.ToString(), Message = kex.Message });
                }
            }
            catch (Exception ex)
            {
                // Unexpected exceptions give 500 with a type and message body.
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { Error = ex.GetType().Name, Message = ex.Message });
            }
        }

        /// <summary>
        /// Adds a lowercased tag to a downstream object from the body. An event is published only
        /// when the repository reports a change.
        /// </summary>
        [Route("{downstreamId}/tags")]
        [HttpPost]
        public async Task<IHttpActionResult> AddTag([FromUri] string folderId, [FromBody]string tag, [FromUri] string downstreamId)
        {
            // A null body is rejected before the repository is touched.
            if (tag == null) return BadRequest("missing Tag");
            // Lowercasing makes "Lobby" and "lobby" the same stored tag.
            tag = tag.ToLower();

            try
            {
                var repo = await Repository.ConfigureAwait(false);
                // Item3 is false when nothing changed, and Item2 still holds the object if it
                // exists.
                var result = await repo.AddTagAsync(folderId, downstreamId, tag).ConfigureAwait(false);
                // Publishing is skipped when nothing changed, so re-adding an existing tag sends
                // no event.
                if (result.Item3)
                {
                    var relatedObjects = new ObjectLink[]
                    {
                        result.Item1.AsObjectLink(result.Item1.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    };

                    await EventMessageController.PublishEventAsync(
                        Mapper,
                        repo,
                        MessageService,
                        folderId,
                        WebApiAppKey,
                        ObjectModMoniker, DateTime.UtcNow,
                        ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = result.Item1.CommonName,
                            Action = "PUT",
                            Key = downstreamId,
                            Href = this.Request.RequestUri.AbsolutePath,
                            Types = new[] { result.Item2.GetType().Name, "Tag" },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            BeforeData = Mapper.Map<BaseInfo>(result.Item1),
                            AfterData = Mapper.Map<BaseInfo>(result.Item2)
                        }.ToBsonDocument(),
                        bypassPermissions: false, bypassPush: false, objectLinks: relatedObjects).ConfigureAwait(false);
                    // The updated object is returned after publishing.
                    return Ok(Mapper.Map<DownstreamInfo>(result.Item2));
                }
                else if (result.Item2 != null)
                {
                    // The tag was not found but the object has been returned meaning the object was found.
                    return Ok(Mapper.Map<DownstreamInfo>(result.Item2));
                }
                // Only a false flag with no returned object gives 404.
                return NotFound();
            }
            catch (KeepException kex)
            {
                if (kex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else
                {
                    // Other domain errors give 409 with the error code and message.
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = kex.Error.ToString(), Message = kex.Message });
                }
            }
            catch (Exception ex)
            {
                // Any non-domain exception becomes a 500 with its type name and message.
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { Error = ex.GetType().Name, Message = ex.Message });
            }
        }
    }
}
