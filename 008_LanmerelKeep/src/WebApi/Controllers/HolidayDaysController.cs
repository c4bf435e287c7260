/*
 * Serves holiday days within a folder over REST. Listing, reading, creating, updating and deleting
 * mostly go through the generic CRUD base class, keyed by the HolidayDay domain type and the
 * HolidayDayInfo transfer type. Creation and update first reject a missing body or a
 * HolidayExceptionType outside 0 to 255, then hand over to PostItem or PutItem. Two routes call
 * the repository directly: one lists the folder's master holiday days, and one subscribes the
 * folder to a master holiday day, publishes an audit event and answers 201 with a link built from
 * the getHolidayDay route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Serilog;
using System.Net;

namespace Lanmerel.Keep.WebApi.Controllers {
    [RoutePrefix("api/f/{folderId}/holidaydays")]
    public class HolidayDaysController : BaseCrudController<HolidayDay, HolidayDayInfo> {

        public HolidayDaysController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get(string folderId) => await GetItems(folderId);

        /// <summary>
        /// There is no verb attribute here; Web API's naming convention maps a method whose name
        /// starts with Get to HTTP GET. Post passes the route name getHolidayDay to PostItem, and
        /// the subscribe action passes it to CreatedAtRoute, so renaming it means changing all
        /// three.
        /// </summary>
        [Route("{id}", Name = "getHolidayDay")]
        public async Task<IHttpActionResult> Get(string folderId, string id) => await GetItem(folderId, id);

        [Route("master")]
        [HttpGet]
        public async Task<IHttpActionResult> GetMaster(string folderId) {
            try {
                var repo = await Repository;
                var itemList = await repo.GetMasterHolidayDaysAsync(folderId);
                return Ok(Mapper.Map<IEnumerable<HolidayDayInfo>>(itemList));
            }
            catch (KeepException e) {
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, (ErrorResponse) e); // Conflict 409
            }
            catch (Exception e) {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, (ErrorResponse) e);
            }
        }

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post(string folderId, [FromBody] HolidayDayInfo item) {
            if (item == null) {
                return this.StatusCodeWithContent(
                    HttpStatusCode.BadRequest,
                    new ErrorResponse {
                        Error = "ArgumentException",
                        Message = "Missing HolidayDayInfo in request body"
                    });
            }
            // The enum is cast to int so that values outside the byte range, which a JSON body can
            // still carry, are caught here. For example, 255 passes, while 256 or -1 returns 400
            // before anything reaches the repository.
            if ((int) item.HolidayExceptionType < 0 || (int) item.HolidayExceptionType > byte.MaxValue) {
                return this.StatusCodeWithContent(
                    HttpStatusCode.BadRequest,
                    new ErrorResponse {
                        Error = "ArgumentException",
                        Message = "HolidayExceptionType must be between 0 and 255 (8 bits)"
                    });
            }
            return await this.PostItem("getHolidayDay", folderId, item);
        }
        [Route("subscribe")]
        [HttpPost]
        public async Task<IHttpActionResult> SubscribeToMasterHolidayDay(string folderId, [FromBody] string masterHolidayDayId) {
            try {
                var repo = await this.Repository;
                var item = await repo.AddMasterHolidayDayAsync(folderId, masterHolidayDayId);
                var itemInfo = Mapper.Map<HolidayDayInfo>(item);

                // Publishing sits in its own try so that an audit failure is only logged; the item
                // already returned by AddMasterHolidayDayAsync is still answered with 201.
                try {
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, this.ObjectModMoniker,
                        DateTime.UtcNow, this.ClientDeviceId,
                        new ObjectModEventData {
                            ClientDeviceId = this.ClientDeviceId,
                            CommonName = item.CommonName,
                            Action = "POST",
                            Key = item.Id.ToString(),
                            Href = this.Request.RequestUri.AbsolutePath,
                            Types = new string[] { item.GetType().Name },
                            User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                            AfterData = itemInfo,
                        }.ToBsonDocument(),
                        true, false, 
                        // First array entry is the target of the action e.g. a "user", "holidayday" or "images" object.
                        // Remaining array entries are objects that are affected but are not the target of the direct action e.g. "folder" object if a user is added to a folder
                        new[] { item.AsObjectLink(item.GetType().Name), repo.CurrentUser.AsObjectLink("User") });

                } catch (Exception ex) {
                    Log.Error(ex, "Failed to publish audit event from PostItem. {message}", ex.Message);
                }
                // Location points at the new item through the getHolidayDay route, with the
                // ObjectId rendered as a string.
                return CreatedAtRoute("getHolidayDay", new { folderId = folderId, id = item.Id.ToString() }, itemInfo);
            }
            catch (KeepException e) {
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, (ErrorResponse) e); // Conflict 409
            }
            catch (Exception e) {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, (ErrorResponse) e);
            }
        }
        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put(string folderId, string id, [FromBody] HolidayDayInfo item) {
            if (item == null) {
                return this.StatusCodeWithContent(
                    HttpStatusCode.BadRequest,
                    new ErrorResponse {
                        Error = "ArgumentException",
                        Message = "Missing HolidayDayInfo in request body"
                    });
            }
            // This is the same range check as in Post; a value such as 300 is refused here before
            // PutItem runs.
            if ((int) item.HolidayExceptionType < 0 || (int) item.HolidayExceptionType > byte.MaxValue) {
                return this.StatusCodeWithContent(
                    HttpStatusCode.BadRequest,
                    new ErrorResponse {
                        Error = "ArgumentException",
                        Message = "HolidayExceptionType must be between 0 and 255 (8 bits)"
                    });
            }
            return await PutItem(folderId, id, item);
        }
        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete(string folderId, string id) => await DeleteItem(folderId, id);
    }
}
