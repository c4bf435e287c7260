using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Serilog;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;


namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary/>
    [RoutePrefix("api/f/{folderId}/floorplans/{floorplanId}/items")]
    // ReSharper disable once UnusedMember.Global
    public class FloorplanItemsController : BaseCrudController<FloorplanItem, FloorplanItemInfo>
    {
        /// <summary>
        /// Standard constructor. Its parameters are filled by the dependency injector
        /// and passed on to the base controller.
        /// </summary>
        /// <param name="factory">Must not be null.</param>
        /// <param name="mapper">Must not be null.</param>
        /// <param name="messageService"></param>
        public FloorplanItemsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService)
        {

        }

        /// <summary>
        /// Returns a collection of <see cref="FloorplanItemInfo"/> linked to the given floorplan.
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="floorplanId"></param>
        /// <param name="page">Which page should be retuned. Default is 0.</param>
        /// <param name="pageSize">How many items should be on a page. Defaults is 1000.</param>
        /// <returns>HttpResponseMessage</returns>
        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> GetAll([FromUri] string folderId, [FromUri] string floorplanId, [FromUri] int page = 0,
            [FromUri] int pageSize = 1000)
        {
            // ReSharper disable once PossibleNullReferenceException
            return await GetItems(folderId, false,
                x => x.ObjectLinks
                    .Any(l => l.Relation == "Floorplan" && l.LinkedObjectId == floorplanId.AsObjectId()), page, pageSize);
        }

        /// <summary>
        /// Gets a specific Floorplan item. Pass the id of the Floorplan item to
        /// the id parameter.
        /// </summary>
        /// <param name="folderId">Folder id/path.</param>
        /// <param name="floorplanId"></param>
        /// <param name="id">The id of the Floorplan item.</param>
        /// <returns></returns>
        [Route("{id}", Name = "getFloorplanItem")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string floorplanId, [FromUri] string id)
        {
            // The floorplanId is not checked here, so any item in the folder is returned whatever
            // floorplan appears in the route.
            return await GetItem(folderId, id, null);
        }

        /// <summary>
        /// Creates a new Floorplan item and adds it to the Floorplan. 
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="floorplanId"></param>
        /// <param name="itemInfo">The new Floorplan item.</param>
        /// <returns>The status and the new Floorplan item.</returns>
        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri] string floorplanId,
            [FromBody] FloorplanItemInfo itemInfo)
        {
            try
            {
                var repo = await Repository;
                var item = Mapper.Map<FloorplanItem>(itemInfo);
                // Item1 of the returned pair is the floorplan and Item2 is the stored item; the
                // event and the response both use Item2 rather than the pre-save mapping.
                var floorplanAndFloorplanItem = await repo.AddFloorplanItemToFloorplanAsync(folderId, floorplanId, item);
                var fp = Mapper.Map<FloorplanInfo>(floorplanAndFloorplanItem.Item1);

                // The event is published before the Created response is built, so a failure while
                // publishing reaches the client as an error even though the item was already added
                // to the floorplan.
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey,
                        ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = item.CommonName,
                            Action = "POST",
                            Href = Request.RequestUri.AbsolutePath,
                            Key = itemInfo.Key,
                            Types = new[] {item.GetType().Name, typeof(Floorplan).Name},
                            RelatedObjects = new[]
                            {
                                new ObjectLinkItem {CommonName = fp.CommonName, Href = fp.Href, LinkedObjectKey = fp.Key, Relation = "Floorplan"},
                            },
                            User = new ObjectLinkItem {CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User"},
                            AfterData = Mapper.Map<FloorplanItemInfo>(floorplanAndFloorplanItem.Item2)
                        }.ToBsonDocument(), true, false, item.AsObjectLink(item.GetType().Name), floorplanAndFloorplanItem.Item1.AsObjectLink("Floorplan"), repo.CurrentUser.AsObjectLink("User"));


                // The route values must name every placeholder of the "getFloorplanItem" route
                // (folderId, floorplanId, id) so the Location header resolves; id is taken from
                // the mapped entity after the repository call, which is where the stored item gets
                // its id.
                return CreatedAtRoute("getFloorplanItem",
                    new {folderId, floorplanId, id = item.Id.ToString()}, Mapper.Map<FloorplanItemInfo>(floorplanAndFloorplanItem.Item2));
            }
            catch (KeepException kex)
            {
                // Only KeepException is turned into a 400 with its message; any other exception
                // leaves the action unhandled.
                Log.Error(kex, "Unexpected KeepException in FloorplanItem Post KeepError {error} Message {message}", kex.Error, kex.Message);
                return BadRequest(kex.Message);
            }
        }

        /// <summary>
        /// Updates an existing Floorplan item.
        /// </summary>
        /// <param name="folderId">The id or path of the current directory or folder.</param>
        /// <param name="floorplanId"></param>
        /// <param name="id">The id of the Floorplan item.</param>
        /// <param name="itemInfo">The Floorplan item to be updated.</param>
        /// <returns></returns>
        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string floorplanId, [FromUri] string id, [FromBody] FloorplanItemInfo itemInfo)
        {
            try
            {
                var repo = await Repository;
                // The floorplan is loaded first so its link can be attached to the update; an
                // unknown floorplan id stops the request here before the item is touched.
                var floorplan = await repo.SingleByIdAsync<Floorplan>(floorplanId.AsObjectId(), "Update");
                return await PutItem(folderId, id, itemInfo, repo,
                    floorplan.AsObjectLink("Floorplan"));
            }
            catch (KeepException kex)
            {
                // Same handling as Post: domain errors are logged with their Error code and
                // returned as a bad request.
                Log.Error(kex, "Unexpected KeepException in FloorplanItem Put KeepError {error} Message {message}", kex.Error, kex.Message);
                return BadRequest(kex.Message);
            }
        }

        /// <summary>
        /// Deletes an existing Floorplan item.
        /// </summary>
        /// <param name="folderId">The id or path of the current directory or folder.</param>
        /// <param name="floorplanId"></param>
        /// <param name="id">The id of the Floorplan item.</param>
        /// <param name="itemInfo"></param>
        /// <returns></returns>
        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string floorplanId, [FromUri] string id, [FromBody] FloorplanItemInfo itemInfo)
        {
            try
            {
                var repo = await Repository;
                // As in Put, the floorplan is loaded under the "Update" action before deletion, so
                // removing an item needs rights on the floorplan and not only on the item.
                var floorplan = await repo.SingleByIdAsync<Floorplan>(floorplanId.AsObjectId(), "Update");
                return await DeleteItem(folderId, id, repo, 
                    floorplan.AsObjectLink("Floorplan"));
            }
            catch (KeepException kex)
            {
                // Same handling as Post: domain errors are logged with their Error code and
                // returned as a bad request.
                Log.Error(kex, "Unexpected KeepException in FloorplanItem Delete KeepError {error} Message {message}", kex.Error, kex.Message);
                return BadRequest(kex.Message);
            }
        }
    }
}
