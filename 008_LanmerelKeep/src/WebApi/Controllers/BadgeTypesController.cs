/*
 * Serves the badge types of a folder. Create and update first run the same input checks, and a
 * failure answers 400 with an error code, a message and the offending property name. Otherwise
 * they delegate to the base CRUD helpers. Deletion uses a dedicated repository call and then
 * publishes an object-modification event that carries the deleted badge type as before-data. A
 * missing badge type yields 404, and any other KeepException during deletion yields 400 with the
 * error code and message.
 */
using System;
using MongoDB.Bson;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

using AutoMapper;

using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/badgetypes")]
    public class BadgeTypesController : BaseCrudController<BadgeType, BadgeTypeInfo>
    {
        public BadgeTypesController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService)
        {
        }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
            => await GetItems(folderId, true, null, 0, 1000);

        /// <summary>
        /// Post passes the route name "getBadgeTypes" to PostItem, so the two strings must match.
        /// </summary>
        [Route("{id}", Name = "getBadgeTypes")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
            => await GetItem(folderId, id);

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody]   BadgeTypeInfo item)
        {
            // Basic validate
            var result = ValidateBadgeType(item);
            if (result != null)
            {
                // The body fields take the validator's tuple in order: Item1 as error, Item2 as
                // message, Item3 as propertyName.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = result.Item1, message = result.Item2, propertyName = result.Item3 });
            }
            return await PostItem("getBadgeTypes", folderId, item);
        }

        /// <summary>
        /// Returns null when every check passes. The checks run in sequence, and each failure
        /// overwrites the previous one, so only the last failing check is reported. For example, a
        /// BackBorderThickness of -1 together with a SlidingExpirySpan of -5 seconds reports
        /// SlidingExpirySpan. Unset nullable values skip their check, and a thickness of 0 or a
        /// zero span passes.
        /// </summary>
        Tuple<string, string, string> ValidateBadgeType(BadgeTypeInfo item)
        {
            string message = null;
            string error = null;
            string propertyName = null;
            // Some checks
            // Absolute expiry date can't be in the past
            if (item.AbsoluteExpiryDate.HasValue)
            {
                // Because the comparison is a strict less-than against the current UTC time, a
                // date equal to now or later passes.
                if (item.AbsoluteExpiryDate.Value < DateTime.UtcNow)
                {
                    message = "Absolute Expire Date, if set, must be in the future";
                    error = nameof(KeepExceptionMessages.InvalidPropertySet);
                    propertyName = nameof(item.AbsoluteExpiryDate);
                }
            }
            // Back Border thickness can't be negative
            if (item.BackBorderThickness < 0)
            {
                message = "Back Border Thickness cannot be negative";
                error = nameof(KeepExceptionMessages.InvalidPropertySet);
                propertyName = nameof(item.BackBorderThickness);
            }
            // Front Border thickness can't be negative
            if (item.FrontBorderThickness < 0)
            {
                message = "Front Border Thickness cannot be negative";
                error = nameof(KeepExceptionMessages.InvalidPropertySet);
                propertyName = nameof(item.FrontBorderThickness);
            }

            // Sliding Expiry span can't be negative
            if (item.SlidingExpirySpan.HasValue)
            {
                if (item.SlidingExpirySpan < TimeSpan.FromSeconds(0))
                {
                    message = "Sliding Expiry, if set, cannot be negative";
                    error = nameof(KeepExceptionMessages.InvalidPropertySet);
                    propertyName = nameof(item.SlidingExpirySpan);
                }
            }
            // Success is decided by the message alone, which works because every failing branch
            // sets all three values together.
            if (string.IsNullOrEmpty(message))
            {
                return null;
            }
            return Tuple.Create(error, message, propertyName);
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] BadgeTypeInfo item)
        {
            // Basic validate
            var result = ValidateBadgeType(item);
            // These are the same checks as in Post, so a body whose absolute expiry date has
            // already passed is refused on update too.
            if (result != null)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = result.Item1, message = result.Item2, propertyName = result.Item3 });
            }

            return await PutItem(folderId, id, item);
        }

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            try
            {
                var repo = await Repository;

                // The repository deletes the badge type and returns it. That object is mapped once
                // and used for the event's Key and BeforeData.
                var bt = await repo.DeleteBadgeTypeAsync(folderId, id);
                var mbt = Mapper.Map<BadgeTypeInfo>(bt);
                // The deletion event carries no AfterData and links only the badge type and the
                // current user.
                await EventMessageController.PublishEventAsync(
                    Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = bt.CommonName,
                            Action = "DELETE",
                            Href = Request.RequestUri.AbsolutePath,
                            Key = mbt.Key,
                            Types = new string[] { bt.GetType().Name },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            BeforeData = mbt
                        }.ToBsonDocument(),
                true,
                false,
                new[] { bt.AsObjectLink(bt.GetType().Name), repo.CurrentUser.AsObjectLink("User") }
            );
            }
            catch (KeepException ex)
            {
                // ObjectNotFound is the one error turned into a 404 without logging. Any other
                // KeepException is logged and returned as a 400 with the error name and message.
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                Log.Error(ex, "Unexpected error in DELETE for BadgeType {folderId} KeepError {error} Message {message}", folderId, ex.Error, ex.Message);
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { error = ex.Error.ToString(), message = ex.Message });
            }
            // This is reached only after both the delete and the event publishing have finished
            // without a KeepException.
            return Ok();
        }
    }
}
