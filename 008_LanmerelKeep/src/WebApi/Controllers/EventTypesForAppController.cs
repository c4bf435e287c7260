/*
 * Serves event types attached to one app inside a folder, working through the awaited repository
 * directly rather than the base CRUD helpers and mapping domain objects to EventTypeInfo with the
 * injected mapper. Reads turn an ObjectNotFound KeepException into 404 and any other KeepException
 * into 500. Creation logs any KeepException and returns 400.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.DomainModel;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/apps/{appId}/eventtypes")]
    public class EventTypesForAppController : BaseCrudController<EventType, EventTypeInfo> 
    {
        public EventTypesForAppController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(
            factory, mapper, messageService)
        {
        }

        /// <summary>
        /// Both GET actions share the bare route, and Web API picks between them by the query
        /// parameters present, so this one answers when namespace and nickname are absent.
        /// </summary>
        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string appId)
        {
            try
            {
                var repository = await Repository;
                var eventTypes = await repository.GetEventTypesForAppByFolderAsync(folderId, appId);

                var info = Mapper.Map<IEnumerable<EventTypeInfo>>(eventTypes);
                return Ok(info);
            }
            catch (KeepException ke)
            {
                // A missing object reported by the repository becomes 404; any other KeepException
                // becomes 500 carrying the exception.
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                return InternalServerError(ke);
            }
        }

        /// <summary>
        /// Returns the EventType in the App with the Moniker having the Namespace and Nickname provided
        /// </summary>
        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> GetByMoniker([FromUri] string folderId, [FromUri] string appId, [FromUri] string @namespace,
            [FromUri] string nickname)
        {
            try
            {
                var repository = await Repository;
                var eventTypes = await repository.GetEventTypesForAppByFolderAsync(folderId, appId);
                
                // A match needs both values equal on the same moniker, compared case-sensitively.
                // With namespace "a" and nickname "b", monikers (a, c) and (d, b) do not match but
                // (a, b) does. If several event types match, the first in repository order is
                // returned.
                var eventType = eventTypes.FirstOrDefault(x => x.Monikers.Any(m =>
                    m.Namespace == @namespace && m.Nickname == nickname));

                if (eventType == null)
                {
                    return NotFound();
                }

                var info = Mapper.Map<EventTypeInfo>(eventType);
                return Ok(info);
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                return InternalServerError(ke);
            }
        }


        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri] string appId, [FromBody] EventTypeInfo item)
        {
            try
            {
                var repository = await Repository;
                var eventType = Mapper.Map<EventType>(item);

                var addedEventType = await repository.AddEventTypeToAppAsync(folderId, appId, eventType);

                // The Location target is EventTypesController's getEventType route, whose template
                // holds only folderId and id.
                return CreatedAtRoute("getEventType", new { folderId, appId, id = addedEventType.Id.ToString() },
                    Mapper.Map<EventTypeInfo>(addedEventType));
            }
            catch (KeepException ke)
            {
                // Every KeepException here, not-found included, is logged and returned as 400 with
                // its message, unlike the GET actions.
                Log.Error(ke, "Unexpected KeepException in Adding EventType to App. KeepError {error} Message {message}",
                    ke.Error, ke.Message);

                return BadRequest(ke.Message);
            }
        }
    }
}
