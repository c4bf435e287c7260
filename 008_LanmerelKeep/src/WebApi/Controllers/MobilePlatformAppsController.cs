/*
 * Exposes HTTP endpoints for the platform apps under one mobile app in a folder, routed beneath
 * api/f/{folderId}/apps/{appId}/mobileplatformapps. Listing and creation call the repository
 * directly with both the folder and app ids, and use AutoMapper to turn domain objects into info
 * models. Single get, update and delete hand only the folder and item id to the base CRUD helpers.
 * Creation adds the item, publishes an object-modification event linking the new item, its parent
 * mobile app and the current user, and then answers 201 pointing at the named single-item route.
 * KeepException failures become 400 responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Controller to manage the MobilePlatformApps associated with the MobileApp item
    /// see MobileAppController for routes to modify the actual MobileApp settings
    /// </summary>
    [RoutePrefix("api/f/{folderId}/apps/{appId}/mobileplatformapps")]
    public class MobilePlatformAppsController :
        BaseCrudController<MobilePlatformApp, MobilePlatformAppInfo>
    {

        /// <summary>
        /// Dependencies are passed unchanged to the base controller, which exposes them as
        /// Repository, Mapper and MessageService.
        /// </summary>
        public MobilePlatformAppsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) 
            : base(factory, mapper, messageService)
        {
        }

        /// <summary>
        /// Answers a GET on the bare prefix with every platform app the repository finds for the
        /// given folder and mobile app.
        /// </summary>
        [Route, HttpGet]
        public async Task<IHttpActionResult> GetMobilePatformApps([FromUri] string folderId, [FromUri] string appId)
        {
            // Only KeepException is caught here, so any other exception leaves the action
            // unhandled.
            try
            {
                // Repository is awaited first to get the repository instance, and the second await
                // runs the lookup itself.
                IEnumerable<MobilePlatformApp> items = await (await Repository).GetMobilePlatformAppsForMobileApp(folderId, appId);
                //map the items into what we can return to caller
                var mappedItems = Mapper.Map<IEnumerable<MobilePlatformAppInfo>>(items);

                //Return the items with an OK code
                return Ok(mappedItems);
            }
            catch (KeepException ke)
            {
                // The exception, its Keep error code and its message are logged before the message
                // is returned.
                Log.Error(ke, "Unexpected error in GetAppsForFolderAsync KeepError {error} Message {message}", ke.Error, ke.Message);

                // Only the exception message reaches the caller, as a 400.
                return BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// Gets an item based on information provided in <paramref name="id"/>.
        /// </summary>
        /// <param name="folderId">Parent Id that has a lineage to this item</param>
        /// <param name="appId">MobileAppId that owns the MobilePlatformApp</param>
        /// <param name="id">ID of the MobilePlatformApp</param>
        /// <remarks>
        /// Finds and returns the item from the repository.  This function returns
        /// itself into the http://host:port/routePrefix/{folderId}/id format.
        /// </remarks>
        [Route("{id}", Name = "getMobilePlatformApp"), HttpGet]
        public async Task<IHttpActionResult> GetByMobileApp([FromUri] string folderId, [FromUri] string appId, [FromUri] string id) =>
            await GetItem(folderId, id);


        /// <summary>
        /// Creates a platform app under the mobile app and answers 201 with a Location built from
        /// the named single-item route.
        /// </summary>
        [Route, HttpPost]
        public async Task<IHttpActionResult> PostMobilePatformApp([FromUri] string folderId, [FromUri] string appId,
            [FromBody] MobilePlatformAppInfo itemInfo)
        {
            try
            {
                // One repository instance is kept because the add, the event and the current-user
                // links all use it.
                IRepository repo = await Repository;

                //Map the item
                MobilePlatformApp item = Mapper.Map<MobilePlatformApp>(itemInfo);

                // Item1 holds the parent MobileApp and Item2 the platform app as the repository
                // returns it.
                Tuple<MobileApp, MobilePlatformApp> resultPair = await repo.AddMobilePlatformAppAsync(folderId, appId, item);

                // The parent is mapped to its info model so it can be listed in RelatedObjects as
                // a "MobileApp" link.
                MobileAppInfo parentInfo = Mapper.Map<MobileAppInfo>(resultPair.Item1);


                // Publishes the change after the add has finished. The event data is serialized to
                // BSON, carries the request path, the caller's Key and the stored item as
                // AfterData, and is linked to the new item, its parent app and the current user.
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
                        Href = Request.RequestUri.AbsolutePath,
                        Key = itemInfo.Key,
                        Types = new[] {item.GetType().Name,    typeof(MobileApp).Name},
                        RelatedObjects = new[]
                        {
                            parentInfo.AsObjectLink("MobileApp")
                        },
                        User = new ObjectLinkItem
                        {
                            CommonName = repo.CurrentUser.CommonName,
                            LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                            Relation = "User"
                        },
                        AfterData = Mapper.Map<MobilePlatformAppInfo>(resultPair.Item2)
                    }.ToBsonDocument(),
                    true,
                    false,
                    new[]
                    {
                        item.AsObjectLink(item.GetType().Name),
                        resultPair.Item1.AsObjectLink(nameof(MobileApp)),
                        repo.CurrentUser.AsObjectLink($"User")
                    }
                );

                // "getMobilePlatformApp" names the route on GetByMobileApp. The route values fill
                // its {folderId}, {appId} and {id}, the id coming from the mapped item passed to
                // the add call.
                return CreatedAtRoute("getMobilePlatformApp",
                    new {folderId, appId, id = item.Id.ToString()},
                    Mapper.Map<MobilePlatformAppInfo>(resultPair.Item2)
                );
            }
            catch (KeepException ke)
            {
                // A KeepException thrown by the add or by the event publish ends up here, so the
                // caller gets 400 even if the item was already stored.
                Log.Error(ke, "Unexpected KeepException in DownstreamPost KeepError {error} Message {message}", ke.Error, ke.Message);

                return BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// Update needs only the folder and item ids, which the base PutItem uses.
        /// </summary>
        [Route("{id}"), HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id,
            [FromBody] MobilePlatformAppInfo item) =>
            await PutItem(folderId, id, item);

        /// <summary>
        /// Delete is keyed only by folder and item id through the base DeleteItem.
        /// </summary>
        [Route("{id}"), HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId,
            [FromUri] string id) =>
            await DeleteItem(folderId, id);
    }
    
}
