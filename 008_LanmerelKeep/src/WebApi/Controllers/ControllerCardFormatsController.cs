/*
 * Manages which card formats are assigned to one controller within a folder: it lists them,
 * fetches one, assigns one by its card format path, and removes one. Each action awaits the
 * Repository from RepositoryController, calls a repository method for controller card formats, and
 * maps domain objects to info models with AutoMapper. The two write actions read the controller
 * before changing it, then publish an object-modification audit event through
 * EventMessageController. A failed publish is only logged, so the change stands and the client
 * still receives 200 OK. A KeepException from the repository becomes 400 Bad Request in every
 * action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Newtonsoft.Json;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/controllers/{id}/cardformats")]
    public class ControllerCardFormatsController : RepositoryController
    {
        public ControllerCardFormatsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService)
        {
        }
        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri]string id)
        {
            try
            {
                // Repository is itself awaited before the query runs. Each returned card format is
                // mapped to CardFormatInfo and wrapped with an Href nested under this controller,
                // built from the mapped Key.
                var list = await (await Repository).GetCardFormatsForController(folderId, id);
                // The Select is lazy, so the wrapping runs when the response is serialized, not
                // here.
                var items = Mapper.Map<List<CardFormatInfo>>(list).Select(x => new ControllerCardFormatInfo
                {
                    Href = $"/api/f/{folderId}/controllers/{id}/cardformats/{x.Key}",
                    CommonName = x.CommonName,
                    CardFormatInfo = x
                });
                return Ok(items);
            }
            catch (KeepException ex)
            {
                Log.Error(ex, "Unexpected error in ControllerCardFormats.Get.  KeepError:{keepError}", ex.Error);
                return BadRequest(ex.Message);
            }
        }

        [Route("{cardFormatId}", Name = "getCardFormatOnController")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id, [FromUri] string cardFormatId)
        {
            try
            {
                // Loads every card format assigned to the controller and picks the one whose Id
                // equals the parsed cardFormatId. SingleOrDefault yields null when none match and
                // throws if more than one does.
                var cardFormat = (await (await Repository).GetCardFormatsForController(folderId, id)).SingleOrDefault(x => x.Id == cardFormatId.AsObjectId());
                // Only this controller's assignments are searched, so a card format that is not
                // assigned here gives 404.
                if (cardFormat == null) return NotFound();
                var cardFormatInfo = Mapper.Map<CardFormatInfo>(cardFormat);
                var cardFormatItem = new ControllerCardFormatInfo
                {
                    Href = $"/api/f/{folderId}/controllers/{id}/cardformats/{cardFormat.Id}",
                    CardFormatInfo = cardFormatInfo,
                    CommonName = cardFormat.CommonName
                };
                return Ok(cardFormatItem);
            }
            catch (KeepException ex)
            {
                Log.Error(ex, "Unexpected error in ControllerCardFormats.Get.  KeepError:{keepError}", ex.Error);
                return BadRequest(ex.Message);
            }
        }
        [Route]
        [HttpPut]
        //url is the cardFormat url to assign to the controller
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri]string id, [FromBody] string cardFormatUrl)
        {
            try
            {
                //validate against url
                var r = new Regex(@"^\/api\/f\/(?<folderId>[a-f\d]{24})\/cardformats\/(?<id>[a-f\d]{24})$", RegexOptions.IgnoreCase);
                // The body must be a bare path such as /api/f/{24 hex}/cardformats/{24 hex}. The
                // pattern is case-insensitive and anchored at both ends, so a full URL with scheme
                // and host fails and returns 400.
                if (!r.IsMatch(cardFormatUrl)) return BadRequest("Unable to parse supplied card format URL");
                // Only the id group is read. The folder segment in the body is matched but not
                // compared with the route's folderId.
                var cardFormatId = r.Match(cardFormatUrl).Groups["id"].Value;
                var repo = await Repository;
                // The controller is read before the change so that its CommonName can label the
                // audit event.
                var item = await repo.SingleByIdAsync<Controller>(id.AsObjectId()); //got to get the 'before' snapshot
                var itemInfo = Mapper.Map<ControllerInfo>(item); //get the 'before' info snapshot
                //do the work
                var t = await repo.AddCardFormatToControllerAsync(folderId, id, cardFormatId);
                // Publishing sits in its own try, so any failure here is logged and swallowed
                // after AddCardFormatToControllerAsync has already completed.
                try
                {
                    //audit message, typed for the frontend
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker,
                        DateTime.UtcNow, ClientDeviceId, new ObjectModEventData()
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = item.CommonName,
                            Action = "PUT",
                            Href = Request.RequestUri.AbsolutePath,
                            Key = id,
                            Types = new[] { "CardFormat", "Controller" },
                            User = new ObjectLinkItem()
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            BeforeData = Mapper.Map<ControllerInfo>(t.Item3),
                            AfterData = Mapper.Map<ControllerInfo>(t.Item1)
                        }.ToBsonDocument(), true, false, item.AsObjectLink(item.GetType().Name), repo.CurrentUser.AsObjectLink("User"));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to publish audit event from ControllerCardFormats::Put. {message}", ex.Message);
                }
                //return OK
                return Ok();
            }
            catch (KeepException ex)
            {
                // Failures raised as KeepException by the reads or by the assignment return 400
                // with the exception message appended.
                return BadRequest($"Unable to add card format to controller. {ex.Message}");
            }
            catch (ArgumentNullException)
            {
                // A null body reaches Regex.IsMatch, which throws ArgumentNullException; this
                // handler turns that into 400.
                return BadRequest("Argument cannot be null or empty");
            }
        }

        [Route("{cardFormatId}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id, [FromUri] string cardFormatId)
        {
            try
            {
                var repo = await Repository;
                // This is the same before-change read as in Put, here with an extra Update
                // argument.
                var item = await repo.SingleByIdAsync<Controller>(id.AsObjectId(), "Update"); //got to get the 'before' snapshot
                var itemInfo = Mapper.Map<ControllerInfo>(item); //get the 'before' info snapshot
                // Item2 of the result is mapped to CardFormatInfo and becomes the event's
                // BeforeData. No AfterData is set for a removal.
                var t = await repo.RemoveCardFormatFromControllerAsync(folderId, id, cardFormatId);
                try
                {
                    //audit message, typed for the frontend
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker,
                        DateTime.UtcNow, ClientDeviceId, new ObjectModEventData()
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = item.CommonName,
                            Action = "DELETE",
                            Href = Request.RequestUri.AbsolutePath,
                            Key = itemInfo.Key,
                            Types = new[] { "CardFormat", "Controller" },
                            User =  new ObjectLinkItem()
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            BeforeData = Mapper.Map<CardFormatInfo>(t.Item2)
                        }.ToBsonDocument(), true, false, item.AsObjectLink(item.GetType().Name), repo.CurrentUser.AsObjectLink("User"));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to publish audit event from ControllerCardFormats::Put. {message}", ex.Message);
                }
                //return OK
                return Ok();
            }
            catch (KeepException ex)
            {
                // Unlike Put, this action does not catch ArgumentNullException, so that exception
                // is not turned into 400 here.
                return BadRequest($"Unable to remove card format to controller. {ex.Message}");
            }
        }
    }
}
