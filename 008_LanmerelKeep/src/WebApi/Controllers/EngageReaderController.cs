/*
 * Exposes HTTP endpoints for the engage reader records in a folder: list, get, create, replace and
 * delete go through the BaseCrudController helpers, and further endpoints change one indexed
 * schedule duration, auto-unlock schedule or holiday entry, or set a reader's status or link id.
 * The schedule and holiday endpoints get a before/after pair from the repository, publish an
 * object modification event carrying both states mapped to EngageReaderInfo, and return the after
 * state. Failure to publish is only logged, so it never changes the response. KeepException with
 * ObjectNotFound becomes 404, and other KeepExceptions become 409 or 400 depending on the
 * endpoint.
 */
namespace Lanmerel.Keep.WebApi.Controllers
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using System.Web.Http;

    using Lanmerel.Keep.DomainModel;
    using Lanmerel.Keep.WebApi.Model;

    using MongoDB.Bson;

    using Serilog;

    /// <summary>
    /// Every route below is relative to this prefix, so each action receives folderId from the URI
    /// and passes it to the repository to scope the lookup.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/engagereaders")]
    public class EngageReaderController : BaseCrudController<EngageReader, EngageReaderInfo>
    {
        /// <summary>
        /// The base class keeps these dependencies and exposes them as the Repository, Mapper and
        /// MessageService members used by the custom actions below.
        /// </summary>
        public EngageReaderController(IRepositoryFactory factory, global::AutoMapper.IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService)
        {}

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            return await this.GetItems(folderId, true);
        }

        /// <summary>
        /// The route name is what Post hands to PostItem, so renaming it here requires changing the
        /// string in Post as well.
        /// </summary>
        [Route("{id}", Name = "getEngageReader")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            return await this.GetItem(folderId, id);
        }

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] EngageReaderInfo item)
        {
            // A missing array is swapped for an empty one because Concat below would throw
            // ArgumentNullException on a null source.
            if (item.ScheduleDurations == null)
            {
                item.ScheduleDurations = new EngageScheduleDurationItem[0];
            }

            // Forces exactly 16 entries: the input is extended with 16 default elements and then
            // cut to 16. With 3 entries the result is those 3 followed by 13 defaults; with 20
            // entries only the first 16 survive and the rest are silently dropped.
            item.ScheduleDurations = item.ScheduleDurations.Concat(new EngageScheduleDurationItem[16]).Take(16).ToArray();

            // Same null guard as for ScheduleDurations, needed for the Concat on the next
            // statement.
            if (item.AutoUnlockSchedules == null)
            {
                item.AutoUnlockSchedules = new AutoUnlockScheduleItem[0];
            }

            // Pads or truncates the auto-unlock schedules to 16 entries the same way, e.g. an
            // empty array becomes 16 defaults.
            item.AutoUnlockSchedules = item.AutoUnlockSchedules.Concat(new AutoUnlockScheduleItem[16]).Take(16).ToArray();
            // PostItem receives the "getEngageReader" route name together with the padded item.
            return await this.PostItem("getEngageReader", folderId, item);
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] EngageReaderInfo item)
        {
            // Replace and delete rely entirely on the base helpers; unlike Post, Put does not pad
            // or truncate the schedule arrays.
            return await this.PutItem(folderId, id, item);
        }

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            return await this.DeleteItem(folderId, id);
        }

        /// <summary>
        /// Replaces the schedule duration at the given position. The index is taken from the URI
        /// and passed as-is to the repository, which decides what happens when it is out of range.
        /// </summary>
        [Route("{id}/schedules/{index}")]
        [HttpPut]
        public async Task<IHttpActionResult> UpdateEngageReaderSchedule([FromUri] string folderId, [FromUri] string id,[FromUri] int index,
            [FromBody] EngageScheduleDurationItem scheduleDurationItem)
        {
            try
            {
                var repo = await this.Repository;
                // The API item is mapped to the domain type before the call, so the repository
                // never sees the web model.
                var scheduledDurationInfo = this.Mapper.Map<EngageScheduleDuration>(scheduleDurationItem);
                // The result is a pair: Item1 is used as the state before the change and Item2 as
                // the state after it, as the event payload below shows.
                var updatedItems = await repo.UpdateEngageScheduleAsync(folderId, id, index, scheduledDurationInfo);

                var item = updatedItems.Item1;
                var updated = updatedItems.Item2;
                // Publishing sits in its own try because the repository update has already
                // happened; a messaging failure is logged and the caller still gets 200 with the
                // new state.
                try
                {
                    // The event is linked to the current user under the relation "User", matching
                    // the User field inside the payload.
                    ObjectLink[] links = { repo.CurrentUser.AsObjectLink("User") };
                    // The payload is converted with the MongoDB BSON serializer; Types lists the
                    // runtime type name of the reader plus the changed sub-resource, so consumers
                    // can tell a schedule edit from an edit of the whole reader.
                    await EventMessageController.PublishEventAsync(
                        this.Mapper,
                        repo,
                        this.MessageService,
                        folderId,
                        WebApiAppKey,
                        this.ObjectModMoniker,
                        DateTime.UtcNow,
                        this.ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = this.ClientDeviceId,
                            CommonName = item.CommonName,
                            Action = "PUT",
                            Key = id,
                            Href = this.Request.RequestUri.AbsolutePath,
                            Types = new[] { item.GetType().Name, "EngageScheduleDuration" },
                            User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User", },
                            BeforeData = Mapper.Map<EngageReaderInfo>(updatedItems.Item1),
                            AfterData = Mapper.Map<EngageReaderInfo>(updatedItems.Item2)
                        }.ToBsonDocument(),
                        true,
                        false,
                        links);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to publish audit event from UpdateEngageReaderSchedule. {message}", e.Message);
                }

                // Returns the after state, not the request body, so the client sees whatever the
                // repository stored.
                return Ok(this.Mapper.Map<EngageReaderInfo>(updated));
            }
            catch (KeepException kEx)
            {
                // A missing folder or reader surfaces as ObjectNotFound and becomes 404; every
                // other KeepException becomes 409 with the error code's name and the message.
                if (kEx.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return this.NotFound();
                }
                else
                {
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { ExceptionType = kEx.Error.ToString(), kEx.Message });
                }
            }
            catch (Exception e)
            {
                // Any other exception from the repository or mapping becomes 500 carrying the
                // exception type name and message; publish errors never reach here because the
                // inner catch handles them.
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { ExceptionType = e.GetType().Name, e.Message });
            }
        }

        /// <summary>
        /// Works like UpdateEngageReaderSchedule but targets the auto-unlock schedule at the given
        /// index.
        /// </summary>
        [Route("{id}/autounlockschedules/{index}")]
        [HttpPut]
        public async Task<IHttpActionResult> UpdateEngageReaderUnlockSchedule([FromUri] string folderId, [FromUri] string id, [FromUri] int index,
            [FromBody] AutoUnlockScheduleItem autoUnlockScheduleItem)
        {
            try
            {
                var repo = await this.Repository;
                var autoUnlockScheduleInfo = this.Mapper.Map<AutoUnlockSchedule>(autoUnlockScheduleItem);
                // The repository applies the change and returns the before and after reader states
                // as a pair.
                var updatedItems = await repo.UpdateAutoUnlockScheduleAsync(folderId, id, index, autoUnlockScheduleInfo);


                var item = updatedItems.Item1;
                var updated = updatedItems.Item2;
                try
                {
                    ObjectLink[] links = { repo.CurrentUser.AsObjectLink("User") };
                    await EventMessageController.PublishEventAsync(
                        this.Mapper,
                        repo,
                        this.MessageService,
                        folderId,
                        WebApiAppKey,
                        this.ObjectModMoniker,
                        DateTime.UtcNow,
                        this.ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = this.ClientDeviceId,
                            CommonName = item.CommonName,
                            Action = "PUT",
                            Key = id,
                            Href = this.Request.RequestUri.AbsolutePath,
                            Types = new[] { item.GetType().Name, "AutoUnlockSchedule" },
                            User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User", },
                            BeforeData = Mapper.Map<EngageReaderInfo>(updatedItems.Item1),
                            AfterData = Mapper.Map<EngageReaderInfo>(updatedItems.Item2)
                        }.ToBsonDocument(),
                        true,
                        false,
                        links);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to publish audit event from UpdateEngageReaderUnlockSchedule. {message}", e.Message);
                }

                return Ok(this.Mapper.Map<EngageReaderInfo>(updated));
            }
            catch (KeepException kEx)
            {
                // The error mapping is the same as in the other sub-resource endpoints: 404, 409
                // or 500.
                if (kEx.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return this.NotFound();
                }
                else
                {
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { ExceptionType = kEx.Error.ToString(), kEx.Message });
                }
            }
            catch (Exception e)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { ExceptionType = e.GetType().Name, e.Message });
            }
        }

        /// <summary>
        /// Removes the auto-unlock schedule at the index; there is no body, so the only input
        /// besides the ids is the position.
        /// </summary>
        [Route("{id}/autounlockschedules/{index}")]
        [HttpDelete]
        public async Task<IHttpActionResult> DeleteEngageReaderUnlockSchedule([FromUri] string folderId, [FromUri] string id, [FromUri] int index)
        {
            try
            {
                var repo = await this.Repository;
                // No mapping step is needed here, since the delete works from identifiers only;
                // the result is still a before/after pair.
                var updatedItems = await repo.DeleteAutoUnlockScheduleAsync(folderId, id, index);

                var item = updatedItems.Item1;
                var updated = updatedItems.Item2;
                try
                {
                    ObjectLink[] links = { repo.CurrentUser.AsObjectLink("User") };
                    await EventMessageController.PublishEventAsync(
                        this.Mapper,
                        repo,
                        this.MessageService,
                        folderId,
                        WebApiAppKey,
                        this.ObjectModMoniker,
                        DateTime.UtcNow,
                        this.ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = this.ClientDeviceId,
                            CommonName = item.CommonName,
                            Action = "DELETE",
                            Key = id,
                            Href = this.Request.RequestUri.AbsolutePath,
                            Types = new[] { item.GetType().Name, "AutoUnlockSchedule" },
                            User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User", },
                            BeforeData = Mapper.Map<EngageReaderInfo>(updatedItems.Item1),
                            AfterData = Mapper.Map<EngageReaderInfo>(updatedItems.Item2)
                        }.ToBsonDocument(),
                        true,
                        false,
                        links);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to publish audit event from UpdateEngageReaderUnlockSchedule. {message}", e.Message);
                }

                // The response is the reader after removal, mapped to EngageReaderInfo.
                return Ok(this.Mapper.Map<EngageReaderInfo>(updated));
            }
            catch (KeepException kEx)
            {
                if (kEx.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return this.NotFound();
                }
                else
                {
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { ExceptionType = kEx.Error.ToString(), kEx.Message });
                }
            }
            catch (Exception e)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { ExceptionType = e.GetType().Name, e.Message });
            }
        }

        /// <summary>
        /// Replaces the holiday entry at the index, following the same map, update, publish and
        /// return steps as the schedule endpoints.
        /// </summary>
        [Route("{id}/readerholidays/{index}")]
        [HttpPut]
        public async Task<IHttpActionResult> UpdateEngageReaderHoliday([FromUri] string folderId, [FromUri] string id, [FromUri] int index,
            [FromBody] EngageReaderHolidayItem holidayItem)
        {
            try
            {
                var repo = await this.Repository;
                // The incoming holiday item is converted to the domain EngageReaderHoliday before
                // the repository call.
                var holidayItemInfo = this.Mapper.Map<EngageReaderHoliday>(holidayItem);
                var updatedItems = await repo.UpdateEngageReaderHolidayAsync(folderId, id, index, holidayItemInfo);

                var item = updatedItems.Item1;
                var updated = updatedItems.Item2;
                try
                {
                    ObjectLink[] links = { repo.CurrentUser.AsObjectLink("User") };
                    await EventMessageController.PublishEventAsync(
                        this.Mapper,
                        repo,
                        this.MessageService,
                        folderId,
                        WebApiAppKey,
                        this.ObjectModMoniker,
                        DateTime.UtcNow,
                        this.ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = this.ClientDeviceId,
                            CommonName = item.CommonName,
                            Action = "PUT",
                            Key = id,
                            Href = this.Request.RequestUri.AbsolutePath,
                            Types = new[] { item.GetType().Name, "EngageReaderHoliday" },
                            User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User", },
                            BeforeData = Mapper.Map<EngageReaderInfo>(updatedItems.Item1),
                            AfterData = Mapper.Map<EngageReaderInfo>(updatedItems.Item2)
                        }.ToBsonDocument(),
                        true,
                        false,
                        links);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to publish audit event from UpdateEngageReaderHoliday. {message}", e.Message);
                }

                // The after state is returned even if publishing the event failed.
                return Ok(this.Mapper.Map<EngageReaderInfo>(updated));
            }
            catch (KeepException kEx)
            {
                if (kEx.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return this.NotFound();
                }
                else
                {
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { ExceptionType = kEx.Error.ToString(), kEx.Message });
                }
            }
            catch (Exception e)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { ExceptionType = e.GetType().Name, e.Message });
            }
        }

        /// <summary>
        /// Removes the holiday at the index; the event carries DELETE and both states of the
        /// reader.
        /// </summary>
        [Route("{id}/readerholidays/{index}")]
        [HttpDelete]
        public async Task<IHttpActionResult> DeleteEngageReaderHoliday([FromUri] string folderId, [FromUri] string id, [FromUri] int index)
        {
            try
            {
                var repo = await this.Repository;
                // Uses only the ids and index; the repository returns the before/after pair used
                // in the event.
                var updatedItems = await repo.DeleteEngageReaderHolidayAsync(folderId, id, index);

                var item = updatedItems.Item1;
                var updated = updatedItems.Item2;
                try
                {
                    ObjectLink[] links = { repo.CurrentUser.AsObjectLink("User") };
                    await EventMessageController.PublishEventAsync(
                        this.Mapper,
                        repo,
                        this.MessageService,
                        folderId,
                        WebApiAppKey,
                        this.ObjectModMoniker,
                        DateTime.UtcNow,
                        this.ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = this.ClientDeviceId,
                            CommonName = item.CommonName,
                            Action = "DELETE",
                            Key = id,
                            Href = this.Request.RequestUri.AbsolutePath,
                            Types = new[] { item.GetType().Name, "EngageReaderHoliday" },
                            User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User", },
                            BeforeData = Mapper.Map<EngageReaderInfo>(updatedItems.Item1),
                            AfterData = Mapper.Map<EngageReaderInfo>(updatedItems.Item2)
                        }.ToBsonDocument(),
                        true,
                        false,
                        links);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to publish audit event from UpdateEngageReaderUnlockSchedule. {message}", e.Message);
                }

                // Returns the reader after the holiday was removed.
                return Ok(this.Mapper.Map<EngageReaderInfo>(updated));
            }
            catch (KeepException kEx)
            {
                if (kEx.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return this.NotFound();
                }
                else
                {
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { ExceptionType = kEx.Error.ToString(), kEx.Message });
                }
            }
            catch (Exception e)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { ExceptionType = e.GetType().Name, e.Message });
            }
        }

        /// <summary>
        /// Sets the reader's status. This endpoint publishes no event and returns an empty 200, not
        /// the reader.
        /// </summary>
        [Route("{id}/status")]
        [HttpPut]
        public async Task<IHttpActionResult> UpdateEngageReaderStatus(
            [FromUri] string folderId,
            [FromUri] string id,
            [FromBody] EngageReaderStatusItem statusItem)
        {
            try
            {
                var repo = await this.Repository;
                // The status item is mapped to the domain EngageReaderStatus before it is stored.
                var status = Mapper.Map<EngageReaderStatus>(statusItem);
                // The repository call's result, if any, is not used; success is signalled only by
                // the absence of an exception.
                await repo.UpdateEngageReaderStatusAsync(folderId, id, status);
                return this.Ok();
            }
            catch (KeepException kEx)
            {
                // ObjectNotFound gives 404; other KeepExceptions give 400 with the message, not
                // 409 as in the sub-resource endpoints.
                if (kEx.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return this.NotFound();
                }
                else
                {
                    // Only KeepException is caught in this method; any other exception propagates
                    // to the Web API pipeline.
                    return this.BadRequest(kEx.Message);
                }
            }
        }

        /// <summary>
        /// Stores a link id read from the request body as a raw string, with the same 404/400
        /// mapping as the status endpoint.
        /// </summary>
        [Route("{id}/linkid")]
        [HttpPut]
        public async Task<IHttpActionResult> SetLinkId([FromUri] string folderId, [FromUri] string id, [FromBody] string linkId)
        {
            try
            {
                var repo = await this.Repository;
                // The value goes to the repository as given; no format check or event publication
                // happens in this controller.
                await repo.UpdateEngageReaderLinkIdAsync(folderId, id, linkId);
                return this.Ok();
            }
            catch (KeepException kEx)
            {
                if (kEx.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return this.NotFound();
                }
                else
                {
                    return this.BadRequest(kEx.Message);
                }
            }
        }
    }
}
