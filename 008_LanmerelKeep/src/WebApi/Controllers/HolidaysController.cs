/*
 * Exposes holidays in a folder, with listing, reading, creating and deleting handled by the
 * generic CRUD base class. Update is handled here instead: the stored holiday is loaded, the
 * request body is mapped over it, and the route's id and folder are forced onto the result. The
 * repository's before and after copies then feed an audit event. Errors are sorted by type, and an
 * id that is not an ObjectId is answered as 404.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers {
    [RoutePrefix("api/f/{folderId}/holidays")]
    public class HolidaysController : BaseCrudController<Holiday, HolidayInfo> {

        public HolidaysController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId) => await GetItems(folderId);

        [Route("{id}", Name = "getHoliday")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id) => await GetItem(folderId, id);

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody]HolidayInfo item) => await this.PostItem("getHoliday", folderId, item);

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] HolidayInfo itemInfo) {
            try {
                var repo = await this.Repository;
                // Map(source, destination) copies itemInfo's fields onto the loaded holiday, so
                // fields the mapping does not set keep their stored values.
                var item = Mapper.Map(itemInfo, await repo.SingleByIdAsync<Holiday>(id.AsObjectId(), "Update"));
                // Id and InFolderId are set from the route after mapping, so values in the body
                // cannot move the holiday to another id or folder.
                item.Id                = id.AsObjectId();
                item.InFolderId        = folderId.AsObjectId();

                // mods is a pair, with Item1 used as the state before the update and Item2 as the
                // state after; both are mapped back to HolidayInfo for the event.
                var mods = await repo.UpdateHolidayAsync(item);

                // Publishing is not wrapped in its own try, so a KeepException raised here, after
                // UpdateHolidayAsync has returned, still produces a 400 response.
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, this.ObjectModMoniker,
                    DateTime.UtcNow, this.ClientDeviceId,
                    new ObjectModEventData {
                        ClientDeviceId = this.ClientDeviceId,
                        CommonName = item.CommonName,
                        Action = "PUT",
                        Href = this.Request.RequestUri.AbsolutePath,
                        Key = id,
                        Types = new string[] { item.GetType().Name },
                        User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                        BeforeData = Mapper.Map<HolidayInfo>(mods.Item1),
                        AfterData = Mapper.Map<HolidayInfo>(mods.Item2),
                    }.ToBsonDocument(),
                    true, false, 
                    // First array entry is the target of the action e.g. a "user", "holidayday" or "images" object.
                    // Remaining array entries are objects that are affected but are not the target of the direct action e.g. "folder" object if a user is added to a folder
                    new[] { item.AsObjectLink(item.GetType().Name), repo.CurrentUser.AsObjectLink("User") });
                return Ok();
            }
            catch (KeepException e) {
                // An id that is not a valid ObjectId is answered as 404. Other Keep errors are
                // logged and returned as 400, and exceptions of any type other than the two caught
                // here propagate.
                if (e.Error == KeepExceptionMessages.ArgumentNotAnObjectId) return NotFound();
                Log.Error(e, "Unexpected error in PUT for HolidayController ({folderId}) KeepError {error} Message {message}", folderId, e.Error, e.Message);
                return BadRequest(e.Message);
            }
            catch (AutoMapperMappingException e) {
                Log.Error(e, "Unexpected error in mapping {@holiday} to domain model", itemInfo);
                return BadRequest(e.Message);
            }
        }

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id) => await DeleteItem(folderId, id);
    }
}
