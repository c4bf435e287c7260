/*
 * Serves the HTTP endpoints for visits inside a folder: listing by date window, single-visit CRUD,
 * visit status, the host and the attendee list. Most actions first await the `Repository` property
 * to get a repository, then await one repository call and map the domain result to an Info type
 * with AutoMapper. Plain get, post, put and delete are handed to the base controller helpers. Most
 * handlers turn a `KeepException` whose `Error` is `ObjectNotFound` into 404 and other
 * `KeepException`s into 400. Setting an attendee status also publishes an event through the
 * message service, and a failure there is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Every route below sits under this prefix, so each action gets `folderId` from the URI and
    /// passes it to the repository to scope the lookup.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/visits")]
    public class VisitsController : BaseCrudController<Visit, VisitInfo>
    {
        public VisitsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService) { }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId,
                                                 [FromUri] DateTime? dateRangeStarting = null,
                                                 [FromUri] DateTime? dateRangeEnding = null,
                                                 [FromUri] int? page = 0,
                                                 [FromUri] int pageSize = 1000)
        {
            try
            {
                // A missing start defaults to today's date at UTC midnight.
                dateRangeStarting = dateRangeStarting ?? DateTime.UtcNow.Date;
                // A missing end is one day after the start, whether the start was supplied or
                // defaulted, so a bare request covers a 24-hour window; a start of midnight on
                // some day gives an end of midnight on the next.
                dateRangeEnding = dateRangeEnding ?? dateRangeStarting.Value.AddDays(1);
                // `Repository` is itself awaitable: the outer await obtains the repository, the
                // inner one runs the paged, date-filtered query with the default page 0 and page
                // size 1000.
                var entities = await (await Repository).GetVisitsAsync(folderId, page, pageSize, dateRangeStarting, dateRangeEnding);

                return Ok(Mapper.Map<IEnumerable<VisitInfo>>(entities));
            }
            catch (KeepException e)
            {
                // A missing folder or object becomes 404 without logging; every other keep error
                // is logged and returned as 400 with both the message and the error code.
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                Log.Error(e, "Failed to get Visits");
                return BadRequest($"Unable to get events. {e.Message} Error {e.Error}");
            }
        }

        /// <summary>
        /// The route name `getVisit` is what `Post` passes to `PostItem`.
        /// </summary>
        [Route("{id}", Name = "getVisit")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            return await GetItem(folderId, id);
        }

        [Route("{id}/status")]
        [HttpPut]
        public async Task<IHttpActionResult> UpdateStatus([FromUri] string folderId, [FromUri] string id, [FromBody] string status)
        {
            try
            {
                // `Enum.Parse` is case-sensitive and also accepts numeric strings; its exceptions
                // are not `KeepException`, so this catch block does not handle them.
                var visitStatus = (DomainModel.VisitStatus)Enum.Parse(typeof(DomainModel.VisitStatus), status);
                await (await Repository).SetVisitStatusAsync(folderId, id, visitStatus);
                return Ok();
            }
            catch (KeepException e)
            {
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return BadRequest(e.Message);
            }
        }

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] VisitInfo item)
        {
            return await PostItem("getVisit", folderId, item);
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] VisitInfo item)
        {
            return await PutItem(folderId, id, item);
        }

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id, [FromBody] VisitInfo item)
        {
            // Only the folder and the id reach `DeleteItem`.
            return await DeleteItem(folderId, id);
        }

        [Route("{id}/host", Name = "getHost")]
        [HttpGet]
        public async Task<IHttpActionResult> GetHost([FromUri] string folderId, [FromUri] string id)
        {
            try
            {
                // The repository resolves the visit's host person, which is returned mapped to
                // `PersonInfo`.
                var person = await (await Repository).GetHostForVisitAsync(folderId, id);
                return Ok(Mapper.Map<PersonInfo>(person));
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();

                return BadRequest(ke.Message);
            }
        }

        [Route("{id}/host")]
        [HttpPut]
        public async Task<IHttpActionResult> SetHost([FromUri] string folderId, [FromUri] string id, [FromBody] PersonInfo person)
        {
            try
            {
                // Only the `Key` of the posted person is sent to the repository; the rest of the
                // body is not read.
                await (await Repository).SetHostForVisitAsync(folderId, id, person.Key);
                return Ok();
            }
            catch (KeepException e)
            {
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return BadRequest(e.Message);
            }
        }

        [Route("{id}/attendees")]
        [HttpGet]
        public async Task<IHttpActionResult> GetAttendees([FromUri] string folderId, [FromUri] string id)
        {
            try
            {
                var attendees = await (await Repository).GetAttendeesForVisitAsync(folderId, id);
                return Ok(Mapper.Map<IEnumerable<PersonInfo>>(attendees));
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();

                return BadRequest(ke.Message);
            }
        }

        [Route("{id}/attendees")]
        [HttpPost]
        public async Task<IHttpActionResult> PostAttendees([FromUri] string folderId, [FromUri] string id, [FromBody] PersonInfo person, [FromUri] string status = null)
        {
            try
            {
                // `status` comes from the query string and is passed on as raw text, `null` when
                // omitted. The response echoes the posted person as received.
                await (await Repository).AddAttendeeForVisitAsync(folderId, id, person.Key, status);
                return Ok(person);
            }
            catch (Exception e)
            {
                // This catch takes every exception type, so not-found cases also end as 400 rather
                // than 404.
                Log.Error(e, "Unexpected keep exception in Adding Attendee to Visit {message}", e.Message);
                return BadRequest(e.Message);
            }
        }

        [Route("{id}/attendees/{personId}")]
        [HttpDelete]
        public async Task<IHttpActionResult> RemoveAttendee([FromUri] string folderId, [FromUri] string id, [FromUri] string personId)
        {
            try
            {
                // The attendee is identified by `personId` from the route, not by a request body.
                await (await Repository).RemoveAttendeeFromVisitAsync(folderId, id, personId);
                return Ok();
            }
            catch (Exception e)
            {
                // As with adding, every failure is logged and reported as 400.
                Log.Error(e, "Unexpected keep exception in Removing Attendee from Visit {message}", e.Message);
                return BadRequest(e.Message);
            }
        }

        [Route("{id}/attendees/{personId}/status")]
        [HttpPut]
        public async Task<IHttpActionResult> SetAttendeeStatus([FromUri] string folderId, [FromUri] string id, [FromUri] string personId, [FromBody] string status)
        {
            try
            {
                // The body is parsed into an `AttendeeStatus` by name before the repository is
                // touched, so an unknown name throws before anything is saved.
                var statusEnum = (DomainModel.AttendeeStatus)Enum.Parse(typeof(DomainModel.AttendeeStatus), status);
                var repo = await Repository;
                // The repository is kept in a local because the event publish below needs it as
                // well. The returned tuple holds the visit as `Item1` and the person as `Item2`.
                var tuple = await repo.SetVisitAttendeeStatusAsync(folderId, id, personId, statusEnum);
                var personInfo = Mapper.Map<PersonInfo>(tuple.Item2);
                var visitInfo = Mapper.Map<VisitInfo>(tuple.Item1);

                // Publishing sits in its own try block: once the status change has been stored, a
                // failure to publish is only logged and the request still returns 200.
                try
                {
                    // The event data carries the calling workstation, the person mapped as `Host`,
                    // the visit, and the status name as `Type`. `MailTo` comes from the person's
                    // first email address and is `null` when the person or the address list is
                    // absent or holds no email entry. Object links tie the event to the visit, the
                    // person and the current user.
                    await EventMessageController.PublishEventAsync(
                                Mapper,
                                repo,
                                MessageService,
                                folderId,
                                appKey: "KeepApi",
                                eventTypeMoniker: new Moniker() { Namespace = "KeepApiEvents", Nickname = "VisitorStatusChanged" },
                                occurredOn: DateTime.UtcNow,
                                clientDeviceId: ClientDeviceId,
                                data: new
                                {
                                    Workstation = ClientDeviceId,
                                    Host = personInfo,
                                    Visit = visitInfo,
                                    Type = statusEnum.ToString(),
                                    MailTo = personInfo?.Addresses?.OfType<EmailAddressInfo>()?.FirstOrDefault()?.MailTo
                                }.ToBsonDocument(),
                                bypassPermissions: false, bypassPush: false, objectLinks: new[] { tuple.Item1.AsObjectLink("Visit"), tuple.Item2.AsObjectLink("Person"), repo.CurrentUser.AsObjectLink("User") });
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Failed to publish audit event from PostItem. {message}", exception.Message);
                }

                return Ok();
            }
            catch (KeepException e)
            {
                // The 404 mapping applies to failures from the parse-free repository call; other
                // keep errors become 400 with their message.
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                return BadRequest(e.Message);
            }
        }
    }
}
