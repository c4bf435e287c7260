/*
 * Serves the folder endpoints under api/f for authorized callers. They cover search, raw
 * aggregation, reading and creating folders, event queries, counts, folder obliteration, bulk
 * card-expiry updates, folder tags, and a few instance settings. Each action awaits the repository
 * supplied by the base controller, makes one or more repository calls, maps the domain objects to
 * info models through AutoMapper, and turns KeepException error codes into HTTP status codes.
 * After a write, most actions publish an audit event through
 * EventMessageController.PublishEventAsync, naming the repository's current user as the actor. The
 * write always happens first and the event second, so the event can carry the stored id and the
 * before and after states.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Results;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using Flurl.Http;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using Newtonsoft.Json;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Every route here starts with api/f/{id}, where id is a folder or instance id as a hex
    /// string. Callers must pass the Authorize check before any action runs.
    /// </summary>
    [RoutePrefix("api/f")]
    [Authorize]
    public class FoldersController : BaseController<Folder, FolderInfo>
    {
        /// <summary>
        /// Hands the repository factory, mapper and message service to the base class. The actions
        /// reach them through its Repository (awaited before each use), Mapper and MessageService
        /// members.
        /// </summary>
        public FoldersController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService)
            : base(factory: factory, mapper: mapper, messageService: messageService)
        {
        }


        /// <summary>
        /// Searches and sorts the collection of objects in a folder based on one or more queries
        /// </summary>
        /// <param name="id"></param>
        /// <param name="q"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [Route("{id}")]
        [HttpGet]
        public async Task<IHttpActionResult> Search([FromUri]String id, [FromUri]String q, [FromUri]int page = 0, [FromUri]int pageSize = 1000, [FromUri]bool includeChildFolders = false, [FromUri]bool spanScope=false, [FromUri]string[] forTags=null)
        {
            // Only KeepException is caught below, so any other exception thrown while searching or
            // mapping leaves this action unhandled.
            try
            {
                // check for missing query and tags
                if (string.IsNullOrWhiteSpace(q) && (forTags==null || forTags.Length==0))
                {
                    // When neither a query text nor any tag is given, the result is 200 with an
                    // empty body, not an empty list, and the repository is never called.
                    return Ok();
                }

                //Don't change the search query unless there is a q specified.. if no q is specified it would break the queries letting you get only by tag.
                Match match = null;
                // The empty defaults matter for tag-only searches: with no q, the repository gets
                // an empty query and the default type "KeepObject" (kind stays empty), and the
                // full AutoMapper projection is used because filter is not "?".
                string filter = "";
                string query = "";
                string kind = "";
                string value = "";

                // search the query text
                if (!string.IsNullOrWhiteSpace(q))
                {
                    // The pattern has an optional leading "?", then an optional kind:value prefix,
                    // then the rest as free text. For "?type:Person smith" it gives filter "?",
                    // kind "type", value "Person" and query "smith". For "hello world" the kind
                    // group cannot match (no colon follows "hello"), so the whole text becomes the
                    // query. The value allows only letters, digits and underscores, and the
                    // whitespace after it is consumed.
                    match = Regex.Match(q, @"^(?<filter>[?]){0,1}((?<kind>[a-z]+):(?<value>[_a-z0-9]+)\s*)?(?<query>.*)$", RegexOptions.IgnoreCase);

                    // check to see if the regex mached any parts of the query
                    if (!match.Success)
                    {
                        // The final group and $ accept any text without line breaks, so the match
                        // fails mainly when q holds a line break before its end. In that case the
                        // answer is 404.
                        return NotFound();
                    }

                    // An unmatched optional group yields an empty Value rather than null, so these
                    // four strings are never null after a successful match.
                    filter = match.Groups["filter"].Value;
                    query = match.Groups["query"].Value;
                    kind = match.Groups["kind"]?.Value;
                    value = match.Groups["value"]?.Value;
                }

                // Every action awaits Repository itself before use; the awaited repository also
                // supplies CurrentUser for the audit events.
                var repo = await Repository;

                // Only the kind "type" (compared after ToLower, so "TYPE:Person" also works)
                // changes the type being searched, and its value is passed unchanged. For
                // "type:Person smith" the type is "Person" and the query is "smith". Any other
                // kind, such as "name:bob rest", is parsed and then dropped, leaving type
                // "KeepObject" and query "rest".
                var objs = await repo.SearchAsync(id, query, (!string.IsNullOrEmpty(kind) && kind.ToLower() == "type" ? value : "KeepObject"), page, pageSize, includeChildFolders, spanScope: spanScope, forTags: forTags);

                // we filter the mapping to AutoMapper if the infolevel is set to only 2 (bare bones info)
                var infos = (filter != "?") ? Mapper.Map<IEnumerable<BaseInfo>>(objs) : objs.Select(s => new BaseInfo()
                {
                    Href = string.Format("/api/f/{0}/base/{1}", s.InFolderId, s.Id),
                    CommonName = s.CommonName,
                    Links = new List<Link>
                                {
                                    new Link()
                                    {
                                        // In the "?" form, each result carries exactly one link: a
                                        // relative "takeownership" anchor with the relation
                                        // "TakeOwnership". Its Href is built from the object's
                                        // InFolderId and Id, not from the searched folder id, so
                                        // results from child folders point at their own folder.
                                        Anchor =
                                            new Anchor()
                                            {
                                                Href = "takeownership",
                                                Text = "Take Ownership"
                                            },
                                        Relation = "TakeOwnership"
                                    }
                                }
                });

                // return an indented json array
                return Ok(infos);
            }
            catch (KeepException ex)
            {
                // A search that reaches hidden objects without the needed permission becomes 403,
                // through the ForbiddenResult type nested in RepositoryController.
                if (ex.Error == KeepExceptionMessages.UnableToSearchHiddenObjectsMissingPermissions)
                {
                    return new RepositoryController.ForbiddenResult(Request);
                }
                else if (ex.Error == KeepExceptionMessages.BadQueryFormat)
                {
                    // A malformed query reported by the repository becomes a structured 400 with
                    // Error and Message fields, unlike the plain-text 400 further down.
                    return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = ex.Error.ToString(), Message = ex.Message });
                }

                // Any other KeepException is logged with its error code and message, then returned
                // as a plain-text 400 holding both.
                Log.Error(ex, "Unexpected error in FoldersController Search Error {error}  Message: {message}", ex.Error, ex.Message);
                return BadRequest($"Unexpected error in search {ex.Error} {ex.Message}");
            }
        }

        /// <summary>
        /// Convert JSON object to structure for Aggregation input:
        /// [{"$match":{"_t" : "KeepObject"}}, { "$group" : {_id:"$_t" , count:{$sum:1}}}]
        /// ["{\"$match\":{\"_t\" : \"KeepObject\"}}",{"$group":{"__id":"$_t","count":{"$sum":1}}}]
        /// </summary>
        /// <param name="id"></param>
        /// <param name="collectionName"></param>
        /// <param name="operationStrings"></param>
        /// <param name="queryTimeout"></param>
        /// <param name="jsonStrict"></param>
        /// <returns></returns>
        [Route("{id}/aggregate/{collectionName}")]
        [HttpPost]
        public async Task<IHttpActionResult> Aggregate([FromUri]String id, [FromUri]String collectionName, [FromBody]string[] operationStrings, [FromUri]int queryTimeout = 30, [FromUri]bool jsonStrict = false)
        {
            // A null or empty body fails with 409 Conflict and the error code "MissingPipeline"
            // before the repository is touched.
            if (operationStrings == null || operationStrings.Length==0)
            {
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new ErrorResponse { Error = "MissingPipeline", Message = "Unable to process aggregation query without pipeline operations" });
            }

            // The catch blocks below split outcomes: KeepException gives 400 with its code, and
            // any other exception, including a failed parse of a pipeline stage, gives 500 with
            // only the message.
            try
            {
                // The writer settings only affect how each result document is rendered back to the
                // client; they do not affect how the pipeline is parsed.
                JsonWriterSettings jsonWriterSettings;
                if (!jsonStrict)
                {
                    // Shell mode writes BSON types in mongo shell syntax, such as ObjectId("...")
                    // or ISODate("..."), which a strict JSON parser cannot read.
                    jsonWriterSettings = new JsonWriterSettings {OutputMode = JsonOutputMode.Shell};
                }
                else
                {
                    // Strict mode writes the same types as extended JSON objects, such as {"$oid":
                    // "..."}, so each string can be parsed as standard JSON.
                    jsonWriterSettings = new JsonWriterSettings { OutputMode = JsonOutputMode.Strict };
                }


                // Each array element is one pipeline stage as a JSON string and is parsed on its
                // own. The stage order in the body is kept, and it decides the pipeline order, for
                // example $match before $group.
                BsonDocument[] operations = operationStrings.Select(x => BsonDocument.Parse(x)).ToArray();

                // The repository receives the folder id, the collection name and the timeout in
                // seconds (30 unless given), and returns the result documents.
                var result = await (await Repository).AggregateAsync(id, collectionName, operations, queryTimeout);

                // The response is a JSON array of strings, one serialized document per result, so
                // clients must parse each element again.
                return Ok(result.Select(x => x.ToJson(jsonWriterSettings)).ToArray());
            }
            catch (KeepException ex)
            {
                // The repository's KeepException errors are logged and returned as 400 with the
                // error code and message.
                Log.Error(ex, "Unexpected error in Aggregate");
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = ex.Error.ToString(), ex.Message });
            }
            catch (Exception ex)
            {
                // Everything else, parse errors included, is logged and returned as 500 with only
                // the message.
                Log.Error(ex, "Unexpected error in Aggregate");
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { ex.Message });
            }
        }

        /// <summary>
        /// Gets information about a particular folder by its unique hex ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Route("{id}", Name = "get_folder")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]String id)
        {
            // The repository is fetched before the try block, so a failure there is not turned
            // into the 400 below.
            var repo = await Repository;

            try
            {
                // The "Read" argument names the permission checked during the lookup, and
                // id.AsObjectId() converts the hex route id before the query.
                var obj = await repo.SingleByIdAsync<Folder>(id.AsObjectId(), "Read");

                // build the JSON response without property information
                var item = Mapper.Map<FolderInfo>(obj);

                // return an indented item
                return Ok(item);
            }
            catch (KeepException ex)
            {
                // Every KeepException, not found included, is logged and returned as a plain-text
                // 400 here, not as 404.
                Log.Error(ex, "Unexpected error in FoldersController Get by ID");
                return BadRequest($"Unexpected error getting folder {ex.Error} {ex.Message}");
            }
        }

        /// <summary>
        /// Gets information about child folders within a particular folder
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Route("{id}/folders")]
        [HttpGet]
        public async Task<IHttpActionResult> GetChildFolders([FromUri]String id)
        {
            // Both the repository fetch and the child-folder query run outside the try block, so
            // only mapping failures are logged here.
            var repo = await Repository;

            // Only the id is passed, so child folders are listed without a permission name, unlike
            // the single-folder lookups.
            var folders = await repo.GetChildFoldersAsync(id);

            // A mapping error is logged with "Error in mapping" and then rethrown unchanged, so
            // the caller still sees the failure.
            try
            {
                // build the JSON response
                var foldersInfo = Mapper.Map<FolderInfo[]>(folders);

                // return an indented json array
                return Ok(foldersInfo);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in mapping");
                throw;
            }
        }

        /// <summary>
        /// Creates a new folder with the given parent id and the commonName specified in the JSON body
        /// Currently only commonName is supported.  The parent, if not specified in the uri, must be specified in the body.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="commonName"></param>
        /// <returns></returns>
        [Route("{id}/folders")]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] String id, [FromBody] String commonName)
        {
            // The route id is the parent folder, and the body is a single JSON string used as the
            // new folder's CommonName.
            var repo = await Repository;

            try
            {
                // Only CommonName is set here; every other property of the new folder is left at
                // its default before the add.
                var folder = new Folder
                {
                    CommonName = commonName
                };
                // folder.Id is read after this call for the event key, the object link and the
                // Location header, so the add has to complete first.
                await repo.AddAsync(folder, id);

                // The mapping happens once, after the add, so the audit event and the response
                // body carry the same snapshot.
                var folderInfo = Mapper.Map<FolderInfo>(folder);

                try
                {
                    // The positional arguments follow the parameter order seen in the named calls
                    // further down. The two flags mean bypassPermissions true and bypassPush
                    // false, unlike the other audit calls in this controller. The event is filed
                    // under the parent folder id and links the new folder and the current user.
                    await EventMessageController.PublishEventAsync(
                        Mapper,
                        repo,
                        MessageService,
                        id,
                        WebApiAppKey,
                        ObjectModMoniker,
                        DateTime.UtcNow,
                        ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = folder.CommonName,
                            Action = "POST",
                            Key = folder.Id.ToString(),
                            Href = Request.RequestUri.AbsolutePath,
                            Types = new[] {folder.GetType().Name},
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            AfterData = folderInfo
                        }.ToBsonDocument(), true,false,
                        new ObjectLink[] { folder.AsObjectLink(folder.GetType().Name), repo.CurrentUser.AsObjectLink("User") });
                }
                catch (Exception ex)
                {
                    // A publish failure is only logged, so the folder still exists and the caller
                    // still gets 201.
                    Log.Error(ex, "Failed to publish audit event from PostItem. {message}", ex.Message);
                }

                // The route name "get_folder" belongs to Get, so the Location header points at
                // api/f/{new id} and the body is the mapped folder.
                return CreatedAtRoute("get_folder", new {id = folder.Id.ToString()}, folderInfo);
            }
            catch (KeepException ex)
            {
                // A failed add is logged and reported as a plain-text 400 with the message and
                // error code.
                Log.Error(ex, "Failed to create the child folder");
                return BadRequest($"Unable to create folder. {ex.Message} Error {ex.Error}");
            }
        }

        /// <summary>
        /// Returns event messages for a folder, filtered by the repository and then sorted and
        /// paged here. The page is zero-based: page 2 with pageSize 50 skips 100 events and returns
        /// up to 50.
        /// </summary>
        [Route("{id}/events")]
        [HttpGet]
        public async Task<IHttpActionResult> GetEvents(
            [FromUri]String id, 
            [FromUri]int page = 0, 
            [FromUri]int pageSize = 1000, 
            [FromUri]bool requiresAck=false,
            [FromUri]bool includeSubFolders=false, 
            bool includeSharedInstances=false,
            bool spanScope=false,
            [FromUri]DateTime? startingOn=null, 
            [FromUri]DateTime? endingOn=null, 
            [FromUri]TimeSpan? timeWindowStarting = null,
            [FromUri]TimeSpan? timeWindowEnding = null,
            [FromUri]int priorityThreshold = 0,
            [FromUri]string[] forKeys=null,
            [FromUri]string[] forAllKeys = null,
            [FromUri]string sinceKey=null,
            [FromUri]string query=null,
            [FromUri]string[] forPeopleInAccessLevels = null
            )
        {
            // KeepException gives 404 for ObjectNotFound and 400 otherwise; any other exception
            // also gives 400, but without an error code.
            try
            {
                var repo = await Repository;

                // The repository returns an unexecuted find cursor. The filters are applied there:
                // key lists, acknowledgement, start and end dates, a daily time window, a priority
                // threshold, a starting key, a text query and access levels. Sorting and paging
                // are added afterwards.
                IFindFluent<EventMessage, EventMessage> eventCursor = await repo.GetEventMessagesAsync(
                    folderId: id, 
                    includeSubFolders: includeSubFolders, includeSharedInstances:includeSharedInstances,spanScope:false, 
                    requiresAck: requiresAck, startingOn: startingOn, endingOn: endingOn,
                    timeWindowStarting: timeWindowStarting,timeWindowEnding:timeWindowEnding,
                    priorityThreshold: priorityThreshold, forAnyKeys: forKeys, forAllKeys: forAllKeys, sinceKey:sinceKey, query: query,forPeopleInAccessLevels:forPeopleInAccessLevels);

                // The sort uses only the date part of OccurredOn, newest first, so events from the
                // same day keep no defined order between them. ToEnumerable runs the query, and
                // AutoMapper converts each EventMessage into EventMessageData.
                return Ok(Mapper.Map<IEnumerable<EventMessageData>>(eventCursor
                    .SortByDescending(x => x.OccurredOn.Date)
                    .Skip(page * pageSize)
                    .Limit(pageSize)
                    .ToEnumerable()));
            }
            catch (KeepException ex)
            {
                // A missing folder becomes 404 instead of 400.
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                Log.Error(ex, "Failed to get Events");
                return BadRequest($"Unable to get events. {ex.Message} Error {ex.Error}");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get Events");
                return BadRequest($"Unable to get events. {ex.Message}");
            }
        }

        [Route("{id}/eventsstream")]
        [HttpGet]
        public IEnumerable<EventMessageData> GetEventsStreaming(
            [FromUri]String id,
            [FromUri]int page = 0,
            [FromUri]int pageSize = 1000,
            [FromUri]bool requiresAck = false,
            [FromUri]bool includeSubFolders = false,
            bool includeSharedInstances = false,
            bool spanScope = false,
            [FromUri]DateTime? startingOn = null,
            [FromUri]DateTime? endingOn = null,
            [FromUri]TimeSpan? timeWindowStarting = null,
            [FromUri]TimeSpan? timeWindowEnding = null,
            [FromUri]int priorityThreshold = 0,
            [FromUri]string[] forKeys = null,
            [FromUri]string[] forAllKeys = null,
            [FromUri]string sinceKey = null,
            [FromUri]string query = null,
            [FromUri]string[] forPeopleInAccessLevels = null
        )
        {
            for (int counter = 0; counter < 1000000; counter++)
            {
                yield return new EventMessageData() { PublishedOn = DateTime.Now.Date.AddSeconds(counter), MessageLong = $"Iteration {counter}" };
            }
        }

        /// <summary>
        /// Returns object counts for a folder, filtered by type name ("KeepObject" unless given),
        /// and includes child folders only when asked. The repository's result is returned as is.
        /// </summary>
        [Route("{id}/counts")]
        [HttpGet]
        public async Task<IHttpActionResult> GetCountsByTypeAsync([FromUri] string id, [FromUri] string typeName = "KeepObject", [FromUri] bool includeChildFolders = false)
        {
            try
            {
                // The repository task and its result are awaited in one expression; any
                // KeepException moves straight to the catch below.
                var resultCounts = await (await Repository).GetObjectCountByFolderAsync(id, typeName, includeChildFolders);

                return Ok(resultCounts);
            }
            catch (KeepException ex)
            {
                // Only ObjectNotFound gives 404; any other KeepException is logged and returned as
                // a plain-text 400.
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                Log.Error(ex, "Failed to get Events");
                return BadRequest($"Unable to get events. {ex.Message} Error {ex.Error}");
            }
        }

        /// <summary>
        /// Returns, for each key in the body, the most recent event for that linked object since
        /// the given time. It is a POST so the key list can travel in the body.
        /// </summary>
        [Route("{id}/lastevent")]
        [HttpPost]
        public async Task<IHttpActionResult> GetEventSummaries([FromUri]String id, [FromUri]DateTime since, [FromBody]string[] keys)
        {
            try
            {
                var repo = await Repository;

                // The folder is loaded only to check it and the "Read" permission. Its value is
                // not used afterwards, but a KeepException here (404 for ObjectNotFound) stops the
                // request before the event lookup.
                var folder = await repo.SingleByIdAsync<Folder>(id.AsObjectId(), "Read");

                // The folder id, the cutoff time and the body keys go straight to the repository;
                // the summaries are then mapped to EventMessageSummaryItem.
                var result = await repo.GetMostRecentEventMessageForLinkedObjects(id, since, keys);

                return
                    Ok(Mapper.Map<IEnumerable<EventMessageSummaryItem>>(result));
            }
            catch (KeepException ex)
            {
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = ex.Error.ToString(), ex.Message });
            }
        }

        /// <summary>
        /// Asks the repository for a random PIN between lowValue and highValue for the given
        /// folder. The bounds are required query values, and how they are used is left to the
        /// repository.
        /// </summary>
        [Route("{id}/randompin")]
        [HttpGet]
        public async Task<IHttpActionResult> GetRandomPin([FromUri] string id, [FromUri] long lowValue, [FromUri] long highValue)
        {
            try
            {
                // The result is returned as is, without mapping.
                var random = await (await Repository).GetRandomPinAsync(id, lowValue, highValue);

                return Ok(random);
            }
            catch (KeepException ex)
            {
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }

                // The repository's CardIsAlreadyAssigned error becomes 409 so clients can tell it
                // apart from other failures, which become 400.
                if (ex.Error == KeepExceptionMessages.CardIsAlreadyAssigned)
                {
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = ex.Error.ToString(), ex.Message });
                }
                Log.Error(ex, "Failed to get Events");
                return BadRequest($"Unable to get events. {ex.Message} Error {ex.Error}");
            }
        }

        /// <summary>
        /// Deletes a folder's contents only after several checks pass in order: the "Delete"
        /// permission, a metadata entry for the application "KeepApiInstance", its CanObliterate
        /// value being true, and caller-supplied counts matching the stored ones. Reading the
        /// current counts first, for example from instanceStatus (EventCount 120, ObjectCount 45),
        /// gives the values to send: objectCount=45&amp;eventCount=120.
        /// </summary>
        [Route("{id}/obliterate")]
        [HttpPost]
        public async Task<IHttpActionResult> ObliterateFolder([FromUri] string id, [FromUri] long objectCount, [FromUri] long eventCount)
        {
            try
            {
                var repo = await Repository;

                // The lookup checks the "Delete" permission; a missing folder comes back as
                // ObjectNotFound and becomes 404 in the catch at the end.
                var folder = await repo.SingleByIdAsync<Folder>(id.AsObjectId(), "Delete");

                // SingleOrDefault returns null when no metadata entry belongs to
                // "KeepApiInstance", and throws when several do; that exception is not a
                // KeepException.
                var setting = folder.Metadata.SingleOrDefault(m => m.Application == "KeepApiInstance");
                // A folder with no such metadata entry gets 404 with the error code "MissingFlag".
                if (setting == null)
                {
                    return this.StatusCodeWithContent(HttpStatusCode.NotFound, new { Error = "MissingFlag", Message = "Unable to obliterate folder without CanObliterate flag" });
                }

                // The entry's Values document is turned into a dictionary so that the
                // CanObliterate key can be looked up by name.
                var valueDict = setting.Values.ToDictionary();
                // An absent key or a false value gives 400 "MissingFlag". Only a stored true value
                // lets the request go on.
                if (!valueDict.ContainsKey("CanObliterate") || !(bool)valueDict["CanObliterate"])
                {
                    return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = "MissingFlag", Message = "Unable to obliterate folder without the CanObliterate flag set to true" });
                }

                // Both counts are read again just before deletion, so they reflect the current
                // database state rather than any earlier status call.
                var realObjectCount = await repo.GetInstanceObjectCountAsync(id);
                var realEventCount = await repo.GetFolderEventCountAsync(id);

                // Both counts must match exactly. If an event is added after the caller read the
                // status, 121 against 120 gives 400 "CountsMismatch", and nothing is deleted.
                if (realEventCount != eventCount || realObjectCount!=objectCount)
                {
                    return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = "CountsMismatch", Message = "The counts supplied do not match the current counts in the database.  Unable to proceed" });
                }

                // The deletion happens before the audit event. Once it has run, a publish failure
                // cannot undo it and does not change the 200 result.
                await repo.ObliterateFolderAsync(id);
                // Log the event to the audit log
                try
                {
                    // The event is filed under the parent folder (InFolderId), since the
                    // obliterated folder is the one being cleared. It records the verified counts,
                    // links only the current user, and is not pushed.
                    await EventMessageController.PublishEventAsync(
                        mapper: Mapper, repo: repo, messageService: MessageService,
                        folderId: folder.InFolderId.ToString(), appKey: WebApiAppKey, eventTypeMoniker: new Moniker
                        {
                            Namespace = "KeepApiEvents",
                            Nickname = "ObliterateFolder"
                        }, occurredOn: DateTime.UtcNow, clientDeviceId: ClientDeviceId,
                        data: new
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = folder.CommonName,
                            ObjectCount = realObjectCount,
                            EventCount = realEventCount,
                        }.ToBsonDocument(), bypassPermissions: false, bypassPush: true, objectLinks: new []{repo.CurrentUser.AsObjectLink("User")});
                }
                catch (Exception ex)
                {
                    // A publish failure here is only logged; the obliteration has already
                    // happened.
                    Log.Error(ex, "Failed to publish audit event from ObliterateFolder. {message}", ex.Message);
                }


                // Success returns 200 with no body.
                return Ok();
            }
            catch (KeepException ex)
            {
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = ex.Error, ex.Message });
            }
        }

        /// <summary>
        /// Reports the folder's event count and instance object count together; these are the
        /// values ObliterateFolder expects back.
        /// </summary>
        [Route("{id}/instanceStatus")]
        [HttpGet]
        public async Task<IHttpActionResult> GetInstanceStatus([FromUri] String id)
        {
            try
            {
                var repo = await Repository;

                // The two counts come from separate queries, so the pair is not taken at a single
                // moment.
                var eventCount = await repo.GetFolderEventCountAsync(id);

                var objectCount = await repo.GetInstanceObjectCountAsync(id);

                // The anonymous object serializes to JSON as {EventCount, ObjectCount}.
                var returnObject = new { EventCount = eventCount, ObjectCount = objectCount };

                return Ok(returnObject);
            }
            catch (KeepException ex)
            {
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = ex.Error, ex.Message });
            }
        }

        /// <summary>
        /// Sets a new expiry date on currently active card assignments whose expiry lies within
        /// [ExpiredAfter, ExpiresBefore], inclusive at both ends. With a window from day 10 to day
        /// 20, a card that is already active and expires on day 15 is changed; one expiring on day
        /// 21, or one whose ActiveOn is still in the future, is left alone. A trial run only counts
        /// the cards that would change.
        /// </summary>
        [Route("{id}/extendcards")]
        [HttpPost]
        public async Task<IHttpActionResult> ExtendCardExpiry([FromUri]string id, [FromBody] ExtendCardExpiryRequest request)
        {
            // One batch id links every per-card audit event and the completion event of this call.
            var batchId = Guid.NewGuid().ToString();

            // The stopwatch starts before any repository work, so the elapsed time covers the
            // query, the updates and the event publishing.
            var stopwatch = new Stopwatch(); 
            stopwatch.Start();

            try
            {
                var repo = await Repository;
                // The folder is loaded with "Read" permission; the per-person query below checks
                // "Update" separately.
                var folder = await repo.SingleByIdAsync<Folder>(id.AsObjectId(), "Read");

                // Single throws unless exactly one link has the relation "InInstance". That
                // exception falls into the general catch and gives 500. The linked id is where the
                // completion event is filed.
                var hubLink = folder.ObjectLinks.Single(r => r.Relation == "InInstance");

                // The query returns whole Person records for the folder who hold at least one
                // matching assignment, checked against the "Update" permission.
                var people = await repo.SecureQueryFor<Person>(x =>
                    x.InFolderId == id.AsObjectId() &&
                    x.CardAssignments.Any(a =>
                        a.ActiveOn <= DateTime.UtcNow &&
                        a.ExpiresOn <= request.ExpiresBefore && a.ExpiresOn >= request.ExpiredAfter), "Update");

                // count is the number of cards changed, or in a trial run the number of cards that
                // would change. It feeds the cap check, the completion event and the response.
                var count = 0;
                foreach (var person in people)
                {
                    var personInfo = Mapper.Map<PersonInfo>(person);
                    // The same filter is applied again per card because a matched person may also
                    // hold assignments outside the window, and those must stay as they are.
                    foreach (var card in person.CardAssignments.Where(a =>
                        a.ActiveOn <= DateTime.UtcNow &&
                        a.ExpiresOn <= request.ExpiresBefore && a.ExpiresOn >= request.ExpiredAfter))
                    {
                        // In a trial run nothing is changed and no events are published; only the
                        // count grows.
                        if (request.TrialRun == false)
                        {
                            try
                            {
                                // The before snapshot is mapped before the card is changed,
                                // because the change is made on the same object.
                                var cardInfoBefore = Mapper.Map<CardAssignmentInfo>(card);

                                // Make the update
                                card.ExpiresOn = request.NewExpiryDate;

                                // The after snapshot comes from the same card object, now holding
                                // the new expiry date.
                                var cardInfoAfter = Mapper.Map<CardAssignmentInfo>(card);

                                // Only the changed assignment is written, addressed by folder,
                                // person and card id. The audit publish after it is inside the
                                // same try, so a KeepException from either one is handled by the
                                // catch below.
                                await repo.UpdateCardAssignment(id, person.Id.ToString(), card.Id.ToString(), card);

                                // Log audit event
                                await EventMessageController.PublishEventAsync(
                                    mapper: Mapper,
                                    repo: repo,
                                    messageService: MessageService,
                                    folderId: id,
                                    appKey: "KeepApi",
                                    eventTypeMoniker: ObjectModMoniker,
                                    occurredOn: DateTime.UtcNow,
                                    clientDeviceId: ClientDeviceId,
                                    data: new ObjectModEventData
                                    {
                                        ClientDeviceId = ClientDeviceId,
                                        CommonName = person.CommonName,
                                        Action = "PUT",
                                        Href = Request.RequestUri.AbsolutePath,
                                        Key = person.Id.ToString(),
                                        RelatedObjects = new ObjectLinkItem[1]
                                        {
                                            new ObjectLinkItem
                                            {
                                                CommonName = person.CommonName,
                                                Href = personInfo.Href,
                                                LinkedObjectKey = person.Id.ToString(),
                                                Relation = "Person"
                                            }
                                        },
                                        Types = new[] {"CardAssignment", "Person"},
                                        User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                                        BeforeData = cardInfoBefore,
                                        AfterData = cardInfoAfter,
                                        BatchId = batchId
                                    }.ToBsonDocument(), bypassPermissions: false, bypassPush: false, objectLinks: new[]
                                    {person.AsObjectLink("Person"), repo.CurrentUser.AsObjectLink("User")});
                                // The counter grows only after both the write and the audit event
                                // succeed.
                                count++;
                            }
                            catch (KeepException ex)
                            {
                                // A DuplicateCardNumberInBatch error skips this card: it is not
                                // counted, and the loop goes on.
                                if (ex.Error == KeepExceptionMessages.DuplicateCardNumberInBatch)
                                {
                                    continue;
                                }
                                // Any other KeepException ends the request with 409. Cards already
                                // written stay changed, and no completion event is published.
                                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = ex.Error.ToString(), ex.Message });
                            }
                        }
                        else
                        {
                            // Trial runs count each matching card without changing anything.
                            count++;
                        }
                    }
                    // The cap is checked only after a person's cards are done, and only for real
                    // runs. With 999 cards changed and a next person holding 3 matching cards, the
                    // run stops at 1002. Trial runs count every match. Cards whose new expiry
                    // falls outside the window no longer match, so a repeated call moves on to the
                    // rest.
                    if (count >= 1000 && request.TrialRun==false)
                    {
                        break;
                    }
                }

                // Log Completion Event
                if (!request.TrialRun)
                {
                    // The completion event is filed under the instance folder from the
                    // "InInstance" link, not under the route folder. It records the batch id, the
                    // count, the new date and the elapsed milliseconds, and it is not pushed.
                    await EventMessageController.PublishEventAsync(
                        mapper: Mapper,
                        repo: repo,
                        messageService: MessageService,
                        folderId: hubLink.LinkedObjectId.ToString(),
                        appKey: "KeepApi",
                        eventTypeMoniker: new Moniker
                        {
                            Namespace = "KeepApiEvents",
                            Nickname = "MassExpiryUpdateComplete"
                        },
                        occurredOn: DateTime.UtcNow,
                        clientDeviceId: ClientDeviceId,
                        data: new
                        {
                            BatchId = batchId,
                            CardsUpdated = count,
                            newExpiryDate = request.NewExpiryDate,
                            ElapsedTime = stopwatch.ElapsedMilliseconds
                        }.ToBsonDocument(), bypassPermissions: false, bypassPush: true, objectLinks: new []{repo.CurrentUser.AsObjectLink("User")});
                }

                // The response repeats the count and the trial flag and reports the elapsed time
                // as a TimeSpan, not as the milliseconds used in the event.
                return
                    Ok(new ExtendCardExpiryResponse
                    {
                        CardsUpdated = count,
                        TrialRun = request.TrialRun,
                        ElapsedTime = stopwatch.Elapsed
                    });
            }
            catch (KeepException ex)
            {
                // A KeepException outside the per-card block, for example from the folder lookup,
                // the query or the completion event, gives 409.
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = ex.Error.ToString(), ex.Message });
            }
            catch (Exception ex)
            {
                // Any other exception, such as a missing or duplicated "InInstance" link, gives
                // 500 with the exception type name and message.
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { Error = ex.GetType().Name, ex.Message });
            }
        }
        #region Tag Management
        
        /// <summary>
        /// Returns an array of distinct tags that exist in the folder and child folders
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Route("{id}/tags")]
        [HttpGet]
        public async Task<IHttpActionResult> GetDistinctTags([FromUri] string id)
        {
            // Only KeepException is caught: ObjectNotFound gives 404 and any other error gives
            // 409.
            try
            {
                var repo = await Repository;

                // The repository returns pairs whose first item is a tag and whose second is its
                // count; they are copied in the order received.
                var tags = await repo.GetDistinctTagsAsync(id);

                // The response wraps the pairs in a Counts array of {Tag, Count} objects.
                var response = new TagCountResponse()
                {
                    Counts = tags.Select(x => new TagCountResponse.TagCount {Tag = x.Item1, Count = x.Item2}).ToArray()
                };

                return Ok(response);
            }
            catch (KeepException ex)
            {
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = ex.Error.ToString(), ex.Message });
            }
        }

        /// <summary>
        /// Assigns a tag to a KeepObject within the current instance
        /// </summary>
        /// <param name="id"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        [Route("{id}/tags")]
        [HttpPost]
        public async Task<IHttpActionResult> SetTagOnFolder([FromUri] string id, [FromBody] string tag)
        {
            // A null body is rejected with 400 before any repository work. Only null is checked,
            // so an empty string reaches the repository.
            if (tag == null)
            {
                return BadRequest("missing Tag");
            }

            // Tags are lowercased before storing, so "Red" and "red" are saved as the same tag.
            tag = tag.ToLower();

            try
            {
                //save the new tag value
                var repo = await Repository;
                
                // Loading the folder checks the "Update" permission and supplies its parent id,
                // which the tag call needs together with the folder's own id.
                var folder = await repo.SingleByIdAsync<Folder>(id.AsObjectId(), "Update");
                // The result is a tuple: the first item is used as the before state, the second as
                // the after state, and the third decides whether an audit event is published.
                var result = await repo.AddTagAsync(folder.InFolderId.ToString(), id, tag);
                
                // A true third item leads to the audit event and then the mapped after state. This
                // publish is not wrapped in its own try, so a failure here reaches the catch
                // blocks below.
                if (result.Item3)
                {
                    // The event links the object in its before state, under its runtime type name,
                    // and the current user.
                    var objectLinks = new[] { result.Item1.AsObjectLink(result.Item1.GetType().Name), repo.CurrentUser.AsObjectLink("User") };

                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
                        id, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = result.Item1.CommonName,
                            Action = "PUT",
                            Key = id,
                            Href = Request.RequestUri.AbsolutePath,
                            Types = new[] { result.Item2.GetType().Name, "Tag" },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id
                                    .ToString(),
                                Relation = "User"
                            },
                            BeforeData = Mapper.Map<BaseInfo>(result.Item1),
                            AfterData = Mapper.Map<BaseInfo>(result.Item2)
                        }.ToBsonDocument(),
                        bypassPermissions: false, bypassPush: true, objectLinks: objectLinks.ToArray());

                    // The response is the after state mapped as FolderInfo.
                    return Ok(Mapper.Map<FolderInfo>(result.Item2));
                }
                else
                {
                    // When the third item is false, no event is published; a non-null after state
                    // is still returned as 200.
                    if (result.Item2 != null)
                    {
                        return Ok(Mapper.Map<FolderInfo>(result.Item2));
                    }
                    else
                    {
                        // No after state gives 404.
                        return NotFound();
                    }
                }
            }
            catch (KeepException ex)
            {
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = ex.Error.ToString(), ex.Message });
            }
            catch (Exception ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { Error = ex.GetType().Name, ex.Message });
            }
        }

        /// <summary>
        /// Replaces an existing tag with a new tag on a specific KeepObject within the current instance. This is a partial replacement of the x/tags PUT method.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="tag" > The existing Tag</param>
        /// <param name="newTag">An updated tag to replace the specified tag with</param>
        /// <returns></returns>
        [Route("{id}/tags/{tag}")]
        [HttpPut]
        public async Task<IHttpActionResult> ReplaceTagOnFolder([FromUri] string id, [FromUri] string tag, [FromBody] string newTag)
        {
            // Both tags must be present: the old one from the route and the new one from the body.
            // Either one missing gives 400 before any lookup.
            if (tag == null)
            {
                return BadRequest("Missing Tag");
            }
            if (newTag == null)
            {
                return BadRequest("Missing new Tag");
            }

            // Both tags are lowercased, so the old tag matches the stored lowercase form whatever
            // case is used in the URL.
            tag = tag.ToLower();
            newTag = newTag.ToLower();

            try
            {
                //save the new tag value
                var repo = await Repository;

                var folder = await repo.SingleByIdAsync<Folder>(id.AsObjectId(), "Update");
                // Works like the add call: the repository replaces the old tag with the new one
                // and returns the before and after states and the flag that gates the event.
                var result = await repo.ReplaceTagAsync(folder.InFolderId.ToString(), id, tag, newTag);

                // Only a true flag leads to an audit event and a "PUT" action record with both
                // states.
                if (result.Item3)
                {
                    var objectLinks = new[] { result.Item1.AsObjectLink(result.Item1.GetType().Name), repo.CurrentUser.AsObjectLink("User") };

                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
                        id, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = result.Item1.CommonName,
                            Action = "PUT",
                            Key = id,
                            Href = Request.RequestUri.AbsolutePath,
                            Types = new[] { result.Item2.GetType().Name, "Tag" },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id
                                    .ToString(),
                                Relation = "User"
                            },
                            BeforeData = Mapper.Map<BaseInfo>(result.Item1),
                            AfterData = Mapper.Map<BaseInfo>(result.Item2)
                        }.ToBsonDocument(),
                        bypassPermissions: false, bypassPush: true, objectLinks: objectLinks.ToArray());
                    return Ok(Mapper.Map<FolderInfo>(result.Item2));
                }
                else
                {
                    // A false flag with a non-null after state still returns 200 with that state
                    // and no event.
                    if (result.Item2 != null)
                    {
                        return Ok(Mapper.Map<FolderInfo>(result.Item2));
                    }
                    else
                    {
                        return NotFound();
                    }
                }
            }
            catch (KeepException ex)
            {
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = ex.Error.ToString(), ex.Message });
            }
            catch (Exception ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { Error = ex.GetType().Name, ex.Message });
            }
        }

        /// <summary>
        /// Removes a tag from a KeepObject within the current instance
        /// </summary>
        /// <param name="id"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        [Route("{id}/tags/{tag}")]
        [HttpDelete]
        public async Task<IHttpActionResult> RemoveTagOnFolder([FromUri] String id, [FromUri] string tag)
        {
            // The tag comes from the route. Only null is rejected here, and it is lowercased next
            // so it matches the stored form.
            if (tag == null)
            {
                return BadRequest("Missing tag");
            }

            tag = tag.ToLower();

            try
            {
                //save the new tag value
                var repo = await Repository;

                var folder = await repo.SingleByIdAsync<Folder>(id.AsObjectId(), "Update");
                // Uses the same tuple as the add and replace calls: before state, after state and
                // event flag.
                var result = await repo.RemoveTagAsync(folder.InFolderId.ToString(), id, tag);

                // Unlike add and replace, removal returns 404 whenever the flag is false, even if
                // an after state came back.
                if (result.Item3)
                {
                    var objectLinks = new[] { result.Item1.AsObjectLink(result.Item1.GetType().Name), repo.CurrentUser.AsObjectLink("User") };

                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
                        id, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = result.Item1.CommonName,
                            Action = "PUT",
                            Key = id,
                            Href = Request.RequestUri.AbsolutePath,
                            Types = new[] { result.Item2.GetType().Name, "Tag" },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            BeforeData = Mapper.Map<BaseInfo>(result.Item1),
                            AfterData = Mapper.Map<BaseInfo>(result.Item2)
                        }.ToBsonDocument(),
                        bypassPermissions: false, bypassPush: true, objectLinks: objectLinks.ToArray());
                    return Ok(Mapper.Map<FolderInfo>(result.Item2));
                }
                else
                {
                    // A false flag gives 404 without publishing an event.
                    return NotFound();
                }
            }
            catch (KeepException ex)
            {
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = ex.Error.ToString(), ex.Message });
            }
            catch (Exception ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { Error = ex.GetType().Name, ex.Message });
            }
        }
        #endregion
        #region Instance Updates (Probably needs to be moved)

        /// <summary>
        /// Changes the fully qualified domain name of the given instance and records the change in the audit log.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="newFqdn"></param>
        /// <returns></returns>
        [Route("{id}/fqdn")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] String id, [FromBody] String newFqdn)
        {
            // KeepException gives 404 for ObjectNotFound, 409 for DuplicateInstanceName and 400
            // for any other code; other exceptions give 500.
            try
            {
                var repo = await Repository;

                // The repository returns the instance before and after the change as a pair. The
                // before state is used only for the audit record.
                var result = await repo.ChangeInstanceFqdn(id.AsObjectId(), newFqdn);
                
                // A publish failure is only logged, so the fqdn change stands and the caller still
                // gets 200.
                try
                {
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
                        id, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = result.Item2.CommonName,
                            Action = "PUT",
                            Key = result.Item2.Id.ToString(),
                            Href = Request.RequestUri.AbsolutePath,
                            Types = new[] { result.Item2.GetType().Name },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            BeforeData = Mapper.Map<InstanceInfo>(result.Item1),
                            AfterData = Mapper.Map<InstanceInfo>(result.Item2)
                        }.ToBsonDocument(),
                        bypassPermissions: false, bypassPush: true, objectLinks: new[] { result.Item2.AsObjectLink(result.Item2.GetType().Name), repo.CurrentUser.AsObjectLink("User") });
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to publish audit event for Update of Insatnce FQDN. {message}", ex.Message);
                }

                // Success returns 200 with no body; the new state is only in the audit event.
                return Ok();
            }
            catch (KeepException ex)
            {
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                // A name already used by another instance gives 409 rather than 400.
                if (ex.Error == KeepExceptionMessages.DuplicateInstanceName)
                {
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = ex.Error.ToString(), ex.Message });
                }
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = ex.Error.ToString(), ex.Message });
            }
            catch (Exception ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { Error = ex.GetType().Name, ex.Message });
            }
        }

        /// <summary>
        /// Sets the holiday opt-in on the instance named by the route id and publishes a before and
        /// after audit record. Every KeepException gives 409, and any other exception gives 500.
        /// </summary>
        [Route("{id}/holiday2optin")]
        [HttpPut]
        public async Task<IHttpActionResult> Optin(String id)
        {
            try
            {
                var repo = await Repository;
                // The repository returns the instance before and after the change. The tuple is
                // deconstructed so both states can be mapped as InstanceInfo.
                var (before, after) = await repo.SetHolidayOptInAsync(id.AsObjectId());

                try
                {
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
                        id, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = after.CommonName,
                            Action = "PUT",
                            Key = after.Id.ToString(),
                            Href = Request.RequestUri.AbsolutePath,
                            Types = new[] { after.GetType().Name },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            BeforeData = Mapper.Map<InstanceInfo>(before),
                            AfterData = Mapper.Map<InstanceInfo>(after)
                        }.ToBsonDocument(),
                        bypassPermissions: false, bypassPush: true, objectLinks: new[] { after.AsObjectLink(after.GetType().Name), repo.CurrentUser.AsObjectLink("User") });
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to publish audit event for Update of Instance Holiday2OptIn. {message}", ex.Message);
                }

                return Ok();
            }
            catch (KeepException ex)
            {
                // No KeepException code is singled out here, not even ObjectNotFound; all of them
                // give 409.
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new {Error = ex.Error.ToString(), ex.Message});
            }
            catch (Exception ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new {Error = ex.GetType().Name, ex.Message});
            }
        }

        /// <summary>
        /// Replaces an instance's password policy with the one in the body and publishes the before
        /// and after states. Model.PasswordPolicy is the request shape and
        /// DomainModel.PasswordPolicy is the stored one; they are two separate types.
        /// </summary>
        [Route("{id}/passwordpolicy")]
        [HttpPut]
        public async Task<IHttpActionResult> SetPasswordPolicyAsync(string id, [FromBody]Model.PasswordPolicy newPolicy)
        {
            try
            {
                var repo = await Repository;

                // The instance is loaded with the "Update" permission; a missing or forbidden
                // instance gives a KeepException and 409.
                var instance = await repo.SingleByIdAsync<Instance>(id.AsObjectId(), "Update");

                // The whole policy is replaced by the mapped body, not merged into the existing
                // one.
                instance.PasswordPolicy = Mapper.Map<DomainModel.PasswordPolicy>(newPolicy);

                // The before state comes back from UpdateAsync because the loaded instance has
                // already been changed in memory and can no longer serve as the old snapshot.
                var (before, after) = await repo.UpdateAsync(instance);

                try
                {
                    // As in the other instance updates, the event is filed under the instance id
                    // with both states mapped as InstanceInfo, and a publish failure is only
                    // logged.
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
                        id, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = after.CommonName,
                            Action = "PUT",
                            Key = after.Id.ToString(),
                            Href = Request.RequestUri.AbsolutePath,
                            Types = new[] { after.GetType().Name },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            BeforeData = Mapper.Map<InstanceInfo>(before),
                            AfterData = Mapper.Map<InstanceInfo>(after)
                        }.ToBsonDocument(),
                        bypassPermissions: false, bypassPush: true, objectLinks: new[] { after.AsObjectLink(after.GetType().Name), repo.CurrentUser.AsObjectLink("User") });
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to publish audit event for Update of Instance PasswordPolicy. {message}", ex.Message);
                }

                return Ok();
            }
            catch (KeepException ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = ex.Error.ToString(), ex.Message });
            }
            catch (Exception ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new { Error = ex.GetType().Name, ex.Message });
            }
        }
        #endregion
    }
}
