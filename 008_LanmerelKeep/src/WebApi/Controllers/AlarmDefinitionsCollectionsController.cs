/*
 * Reads, links and unlinks the objects related to an alarm definition through one of three named
 * collections. Each action maps the collection segment to a relation name with FindRelation, then
 * calls the repository's linked-object methods with that name. Put receives the related object as
 * an API href and extracts the id to link from it. A KeepException whose Error is ObjectNotFound
 * becomes 404, and any other KeepException becomes 400 with its message.
 */
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using Serilog;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// The endpoints to get the event sources, alarm types, alarm actions, linked to an alarm definition.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/alarmdefinitions/{id}/collections")]
    public class AlarmDefinitionsCollectionsController : RepositoryController
    {
        public AlarmDefinitionsCollectionsController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }

        /// <summary>
        /// The route constraint admits only lowercase letters in the collection segment.
        /// </summary>
        [Route("{collection:regex([a-z]+)}")]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id, [FromUri] string collection)
        {
            try
            {
                var repo = await Repository;
                var relation = FindRelation(collection, out var isOneToOne);
                // Linked objects are fetched as KeepObject and mapped as BaseInfo, whatever their
                // concrete type.
                var relatedObjects = await repo.GetLinkedObjectsAsync<KeepObject>(folderId, id, relation);
                return Ok(Mapper.Map<IEnumerable<BaseInfo>>(relatedObjects));
            }
            catch (KeepException ex)
            {
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else
                {
                    return BadRequest(ex.Message);
                }
            }
        }

        [Route("{collection:regex([a-z]+)}")]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromUri] string collection, [FromBody] string relatedHref)
        {
            try
            {
                var repo = await Repository;
                // Matches "/api/f/{24 hex}/{letters}/{24 hex}", optionally followed by
                // "/{letters}/{24 hex}", case-insensitively, with nothing before or after. So a
                // trailing slash or a query string fails the match and gets the 400 below.
                var regex = new Regex(@"^\/api\/f\/(?<folderId>[a-f\d]{24})\/[a-z]+\/(?<id>[a-f\d]{24})(?<sub>\/(?<subpart>[a-z]+)\/(?<subid>[a-f\d]{24}))?$", RegexOptions.IgnoreCase);
                if (!regex.IsMatch(relatedHref))
                {
                    return BadRequest("Unable to parse supplied URL");
                }
                // Match is run again for each group, on the same input, so both groups come from
                // the same parse.
                var idPartOfHref = regex.Match(relatedHref).Groups["id"].Value;
                var subIdPartOfHref = regex.Match(relatedHref).Groups["subid"].Value;
                // When the href names a sub-item, the sub-item's id is linked instead of the
                // parent's; for example, ".../people/P/addresses/A" links A.
                var relationshipId = string.IsNullOrEmpty(subIdPartOfHref) ? idPartOfHref : subIdPartOfHref; 
                var relation = FindRelation(collection, out var isOneToOne);
                var relatedObjectMustExist = false;
                // If this lookup throws a KeepException with ObjectNotFound, the catch below
                // answers 404 before anything is linked.
                if (relation == "EventTypes")
                {
                    // check to see if event type exists first
                    await repo.OpenGetByIdAsync<EventType>(relationshipId.AsObjectId());
                    relatedObjectMustExist = true;
                }
                if (relation == null)
                {
                    return BadRequest($"Unsupported collection {collection}.  Possible values are EventSources|EventTypes|Actions");
                }
                else
                {
                    // FindRelation always sets isOneToOne to false, so this call always receives
                    // false.
                    await repo.AddLinkedObjectAsync<AlarmDefinition, KeepObject>(folderId, id, relation, relationshipId, isOneToOne);
                    return Ok();
                }
            }
            catch (KeepException ex)
            {
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else
                {
                    return BadRequest(ex.Message);
                }
            }
            catch (ArgumentNullException)
            {
                // A null relatedHref makes Regex.IsMatch throw ArgumentNullException, which lands
                // here as a 400.
                return BadRequest("Argument cannot be null or empty");
            }
        }

        /// <summary>
        /// The trailing relationId segment is optional; when it is absent, null reaches the
        /// repository as linkedObjectId.
        /// </summary>
        [Route("{collection:regex([a-z]+)}/{relationId?}")]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id, [FromUri] string collection, [FromUri] string relationId = null)
        {
            try
            {
                var repo = await Repository;
                string relation = FindRelation(collection, out var isOneToOne);
                if (relation == null)
                {
                    return BadRequest($"Unsupported collection {collection}.  Possible values are EventSources|EventTypes|AlarmActions");
                }
                else
                {
                    await repo.RemoveLinkedObjectAsync<AlarmDefinition, KeepObject>(folderId, id, relation, linkedObjectId: relationId);
                    return Ok();
                }
            }
            catch (KeepException ex)
            {
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else
                {
                    return BadRequest(ex.Message);
                }
            }
            catch (ArgumentNullException)
            {
                return BadRequest("Argument can not be null or empty");
            }
        }

        /// <summary>
        /// The input is lowercased before matching, so "EventTypes" and "eventtypes" both give
        /// "EventTypes". The three accepted values map to EventSources, EventTypes and
        /// AlarmActions, any other value returns null, and isOneToOne is false on every path.
        /// </summary>
        private static string FindRelation(string collection, out bool isOneToOne)
        {
            string relation = null;
            isOneToOne = false;
            switch (collection.ToLower())
            {
                case "eventsources":
                    relation = "EventSources";
                    break;
                case "eventtypes":
                    relation = "EventTypes"; 
                    break;
                case "alarmactions":
                    relation = "AlarmActions";
                    break;
            }
            return relation;
        }
    }
}
