/*
 * Exposes create, read, update and delete endpoints for access levels inside a folder, plus a
 * listing of the people assigned to one access level. Reads go through the base controller's
 * GetItems and GetItem helpers. Writes first await the inherited Repository task, map between the
 * AccessLevel entity and the AccessLevelInfo shape with AutoMapper, call the repository, and then
 * publish an object-modification event describing the change. KeepException errors from the
 * repository become HTTP status codes per action: 404 for missing objects on POST and on the
 * people listing, 403 for permission errors on PUT, and 400 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Lanmerel.Keep.DomainModel;
using AutoMapper;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Every route below is relative to this prefix, so each action receives the folderId segment
    /// from the URL.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/accesslevels")]
    public class AccessLevelsController : BaseCrudController<
            AccessLevel,
            AccessLevelInfo>
    {

        #region Constructor

        public AccessLevelsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService)
        {
        }

        #endregion
        #region Route methods

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId)
        {
            // Passing includeChildFolders as false keeps access levels held in nested folders out
            // of the list.
            return await GetItems(folderId, includeChildFolders: false);
        }

        /// <summary>
        /// Post's CreatedAtRoute uses this route name to build the Location header for a newly
        /// created item.
        /// </summary>
        [Route("{id}", Name = "getAccessLevel")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId, [FromUri]string id)
        {
            return await GetItem(folderId, id);
        }


        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri]string folderId, [FromBody] AccessLevelInfo infoItem)
        {
            try
            {
                var repository = await this.Repository;
                AccessLevel item = Mapper.Map<AccessLevel>(infoItem);
                // The returned entity, not the input, carries the stored Id, so it is mapped back
                // and used for the event key and the response.
                AccessLevel result = await repository.AddAccessLevelAsync(folderId, item);
                infoItem = Mapper.Map<AccessLevelInfo>(result);

                // The event is published only after the add succeeded. For a POST it carries
                // AfterData but no BeforeData, and it is linked to both the new item and the
                // calling user.
                await EventMessageController.PublishEventAsync(Mapper, repository, this.MessageService, folderId,
                    WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                    new ObjectModEventData()
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = item.CommonName,
                        Action = "POST",
                        Href = Request.RequestUri.AbsolutePath,
                        Key = infoItem.Key,
                        Types = new[] { item.GetType().Name },
                        User = new ObjectLinkItem { CommonName = repository.CurrentUser.CommonName, LinkedObjectKey = repository.CurrentUser.Id.ToString(), Relation = "User" },
                        AfterData = infoItem
                    }.ToBsonDocument(),
                    bypassPermissions: false, bypassPush: false, objectLinks: new[] { item.AsObjectLink(item.GetType().Name), repository.CurrentUser.AsObjectLink("User") });


                // Answers 201 Created with a Location built from the getAccessLevel route, for
                // example api/f/{folderId}/accesslevels/{new id}, and a body mapped again from the
                // stored result.
                return CreatedAtRoute("getAccessLevel", new {
                    folderId = folderId,
                    id = result.Id.ToString()
                }, Mapper.Map<AccessLevelInfo>(result));
            }
            catch (KeepException keepException)
            {
                // A missing object maps to 404; any other KeepException becomes a 400 carrying the
                // exception's message.
                if (keepException.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return BadRequest(keepException.Message);
            }

        }


        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri]string folderId, [FromUri]string id, [FromBody] AccessLevelInfo infoItem)
        {
            try
            {
                var repo = await this.Repository;

                // The before-snapshot is mapped from its own load, so the event's BeforeData shows
                // the stored item before the request body is merged in on the next line.
                var beforeData = Mapper.Map<AccessLevelInfo>(await repo.SingleByIdAsync<AccessLevel>(id.AsObjectId(),"Update"));

                // Mapping the body onto a loaded entity keeps stored fields that AccessLevelInfo
                // does not map, which a freshly created entity would lose.
                AccessLevel item = Mapper.Map(infoItem, await repo.SingleByIdAsync<AccessLevel>(id.AsObjectId(), "Update"));
                // The id and folder from the URL replace whatever the body supplied, so the update
                // targets the item and folder that were addressed.
                item.Id = id.AsObjectId();
                item.InFolderId = folderId.AsObjectId();
                var result = await repo.UpdateAccessLevelAsync(item);
                var afterData = Mapper.Map<AccessLevelInfo>(result);

                await EventMessageController.PublishEventAsync(Mapper, repo, this.MessageService, folderId,
                    WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                    new ObjectModEventData()
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = item.CommonName,
                        Action = "PUT",
                        Href = Request.RequestUri.AbsolutePath,
                        Key = afterData.Key,
                        Types = new[] { item.GetType().Name },
                        User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                        BeforeData = beforeData,
                        AfterData = afterData
                    }.ToBsonDocument(),
                    bypassPermissions: false, bypassPush: false, objectLinks: new[] { item.AsObjectLink(item.GetType().Name), repo.CurrentUser.AsObjectLink("User") });

                // Returns 200 with no body; a client that needs the new state must read it again.
                return Ok();
            }
            catch (KeepException ke)
            {
                // A permissions failure becomes 403 with the exception as content. Every other
                // KeepException is logged together with the request body and returned as 400.
                if (ke.Error == KeepExceptionMessages.PermissionsError)
                {
                    return this.StatusCodeWithContent(System.Net.HttpStatusCode.Forbidden, ke);
                }
                
                Log.Error(ke, "Unexpected error in Post for AccessLevelController ({folderId}, {@source}) KeepError {error} Message {message}",
                    folderId, infoItem, ke.Error, ke.Message);
                return BadRequest(ke.Message);
            }

        }

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri]string folderId, [FromUri]string id)
        {
            try
            {
                var repo = await this.Repository;

                

                // DeleteAsync returns the removed entity. It is the only source for the event's
                // name, key and BeforeData, because the record no longer exists afterwards.
                var item = await repo.DeleteAsync<AccessLevel>(folderId, id);


                var infoItem = Mapper.Map<AccessLevelInfo>(item);

           

                await EventMessageController.PublishEventAsync(Mapper, repo, this.MessageService, folderId,
                    WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                    new ObjectModEventData()
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = item.CommonName,
                        Action = "DELETE",
                        Href = Request.RequestUri.AbsolutePath,
                        Key = infoItem.Key,
                        Types = new[] { item.GetType().Name },
                        User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                        BeforeData = infoItem
                    }.ToBsonDocument(),
                    bypassPermissions: false, bypassPush: false, objectLinks: new[] { item.AsObjectLink(item.GetType().Name), repo.CurrentUser.AsObjectLink("User") });

                return Ok();

            }
            catch (KeepException ke)
            {
                // Unlike Post and the people listing, no error here maps to 404; every
                // KeepException is logged and becomes 400.
                Log.Error(ke, "Unexpected error in DELETE for AccessLevelController ({folderId}) KeepError {error} Message {message}",
                    folderId, ke.Error, ke.Message);
                return BadRequest(ke.Message);
            }
        }

        [Route("{id}/people")]
        [HttpGet]
        public async Task<IHttpActionResult> GetPeopleInAccessLevel([FromUri]string folderId, [FromUri]string id)
        {
            try
            {
                // Repository is a task, so it is awaited before the call; the people found for the
                // access level are mapped to PersonInfo for the response.
                var items = await (await this.Repository).GetPeopleForAccessLevelAsync(folderId, id);

                return Ok(Mapper.Map<IEnumerable<PersonInfo>>(items));
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return BadRequest(ke.Message);
            }
        }

        #endregion

    }
}
