/*
 * Manages the fields of a badge type, addressed under both a folder id and a badge type id.
 * Listing filters fields by an object link to the badge type. Creating goes through a repository
 * call that attaches the field to its badge type, then publishes an object-modification event that
 * names both, then answers with the created field's location. Update and delete first load the
 * badge type so that its object link can be passed to the base helpers. Each write action logs a
 * KeepException and answers with a 400 carrying its message.
 */
#region Using
using System;
using System.Threading.Tasks;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using Serilog;
using System.Web.Http;
using System.Linq.Expressions;
using System.Linq;
using MongoDB.Bson;
#endregion
namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/badgetypes/{badgeTypeId}/fields")]
    public class BadgeTypeFieldsController : BaseCrudController<BadgeTypeField, BadgeTypeFieldInfo>
    {
        public BadgeTypeFieldsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService)
        {
        }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> GetAll(  [FromUri] string folderId, 
                                                      [FromUri] string badgeTypeId,
                                                      [FromUri] int page = 0, 
                                                      [FromUri] int pageSize = 1000)
        {
            // The filter starts from an always-true predicate so that further conditions can be
            // chained onto it with And.
            var filter = WhereAllExtensions<BadgeTypeField>.True();
            // A field matches when any of its object links has the relation "BadgeType" and points
            // at badgeTypeId converted to an ObjectId. Paging comes from the query string and
            // defaults to page 0 with a page size of 1000.
            filter = filter.And(x => x.ObjectLinks.Any(l => l.Relation == "BadgeType" && l.LinkedObjectId == badgeTypeId.AsObjectId()));
            return await GetItems(folderId, true, filter, page, pageSize);
        }

        /// <summary>
        /// Post uses this route name in CreatedAtRoute, supplying folderId, badgeTypeId and id as
        /// the route values.
        /// </summary>
        [Route("{id}", Name = "getBadgeTypeField")]
        [HttpGet]
        public async Task<IHttpActionResult> Get( [FromUri] string folderId, 
                                                  [FromUri] string badgeTypeId,
                                                  [FromUri] string id)
            => await GetItem(folderId, id, null);

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, 
                                                  [FromUri] string badgeTypeId,
                                                  [FromBody] BadgeTypeFieldInfo itemInfo)
        {
            IRepository repo = null;

            try
            { 
                repo = await Repository;

                // Add the field to the badge type
                var item = Mapper.Map<BadgeTypeField>(itemInfo);
                // The repository returns a pair. Item1 is the badge type, used below for the
                // event's related object and its object link. Item2 is the stored field, from
                // which both the event's AfterData and the response body are mapped.
                var items = await repo.AddBadgeTypeFieldToBadgeTypeAsync(folderId, badgeTypeId, item);

                var bt = Mapper.Map<BadgeTypeInfo>(items.Item1);
                // The event lists both the field's type name and BadgeType in Types. It attaches
                // object links for the badge type, the field and the current user.
                await EventMessageController.PublishEventAsync(
                    Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = item.CommonName,
                            Action = "POST",
                            Href = Request.RequestUri.AbsolutePath,
                            Key = itemInfo.Key,
                            Types = new string[] { item.GetType().Name, typeof(BadgeType).Name },
                            RelatedObjects = new[] {
                                new ObjectLinkItem
                                {
                                    CommonName = bt.CommonName,
                                    Href = bt.Href,
                                    LinkedObjectKey = bt.Key,
                                    Relation = "BadgeType"
                                }
                            },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            AfterData = Mapper.Map<BadgeTypeFieldInfo>(items.Item2)
                        }.ToBsonDocument(),
                true,
                false,
                new[] { items.Item1.AsObjectLink("BadgeType"), item.AsObjectLink(item.GetType().Name), repo.CurrentUser.AsObjectLink("User") }
            );

                // The location is built from the "getBadgeTypeField" route, using the id of the
                // domain item mapped from the request body.
                return CreatedAtRoute("getBadgeTypeField", new {
                                        folderId,
                                        badgeTypeId,
                                        id = item.Id.ToString()
                                       }, Mapper.Map<BadgeTypeFieldInfo>(items.Item2));
            }
            catch (KeepException ex)
            {
                // Only KeepException is caught here. It is logged with its error code and message,
                // and the message text alone goes back to the caller in a 400.
                Log.Error(ex, "Unexpected KeepException in BadgeTypeField Post KeepError {error} Message {message}", ex.Error, ex.Message);
                return BadRequest(ex.Message);
            }
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put(   [FromUri] string folderId, 
                                                    [FromUri] string badgeTypeId,
                                                    [FromUri] string id, 
                                                    [FromBody] BadgeTypeFieldInfo itemInfo)
        {
            try
            {
                var repo = await Repository;
                // The badge type is loaded first, with "Update" passed to the lookup as it stands,
                // so that its object link can be handed to PutItem along with the field. A
                // KeepException from this lookup also ends in a 400.
                var bt = await repo.SingleByIdAsync<BadgeType>(badgeTypeId.AsObjectId(), "Update");
                return await PutItem(   folderId, id, itemInfo, repo,
                                        bt.AsObjectLink("BadgeType"));
            }
            catch (KeepException ex)
            {
                Log.Error(ex, "Unexpected KeepException in BadgeTypeField Put KeepError {error} Message {message}", ex.Error, ex.Message);
                return BadRequest(ex.Message);
            }
        }

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, 
                                                    [FromUri] string badgeTypeId,
                                                    [FromUri] string id)
        {
            try
            {
                var repo = await Repository;
                // This is the same badge type lookup as in Put, so that DeleteItem receives the
                // badge type's object link next to the field id.
                var bt = await repo.SingleByIdAsync<BadgeType>(badgeTypeId.AsObjectId(), "Update");
                return await DeleteItem(  folderId, id, repo,
                                          bt.AsObjectLink("BadgeType"));
            }
            catch (KeepException ex)
            {
                Log.Error(ex, "Unexpected KeepException in BadgeTypeField Delete KeepError {error} Message {message}", ex.Error, ex.Message);
                return BadRequest(ex.Message);
            }
        }
    }
}
