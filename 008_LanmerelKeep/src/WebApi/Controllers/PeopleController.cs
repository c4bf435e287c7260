/*
 * Exposes HTTP endpoints for people stored in a folder. They cover lookups by email, active card
 * number or card record id, single and batch creation, update, deletion, linking a user,
 * access-level assignment, visit queries and a face comparison. Most actions open the repository
 * from the base controller, call one repository method, and map domain objects to and from their
 * Info shapes with AutoMapper. Every change publishes an audit event through
 * EventMessageController after the repository call succeeds. Domain errors arrive as KeepException
 * and become 404, 403, 409 or 400 responses by their Error value. Deletion also revokes a person's
 * mobile credentials through the injected IOrigo service before removing the record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System.Text.RegularExpressions;
using System.Net;
using Serilog;
using System.Diagnostics;
using Lanmerel.Keep.Origo;
using Newtonsoft.Json.Linq;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// The lookup actions that have no route template share this path with the paged list, and Web
    /// API picks among them by the query parameters a request carries: email, card or recordId.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/people")]
    public class PeopleController : BaseCrudController<Person, PersonInfo>
    {
        /// <summary>
        /// Only Delete uses this, to get an access token and remove the user for a person whose
        /// cards carry a mobile credential id.
        /// </summary>
        private readonly IOrigo _origoMethods;
        public PeopleController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService, IOrigo origoMethods) 
            : base(factory, mapper, messageService)
        {
            _origoMethods = origoMethods;
        }

        //Note: Named route in order to create link on Post
        [Route(Name = "getAllPeople")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] int page = 0, [FromUri] int pageSize = 1000)
        {
            // The defaults of page 0 and pageSize 1000 apply when the query leaves them out. The
            // paging itself is done by the base class.
            return await GetItems(folderId, false, null, page, pageSize);
        }

        /// <summary>
        /// Chosen when the query has an email parameter. The folder and email go to the repository
        /// lookup unchanged, and the result is mapped to PersonInfo.
        /// </summary>
        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> GetByEmail([FromUri] string folderId, [FromUri] string email)
        {
            try
            {
                var person = await (await Repository).GetPersonByEmailAddressAsync(folderId, email);
                return Ok(Mapper.Map<PersonInfo>(person));
            }
            catch (KeepException ke)
            {
                // ObjectNotFound is the one domain error treated as an expected outcome. Any other
                // KeepException is logged with the folder and email and returned as a 400 carrying
                // the exception message.
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();
                Log.Error(ke, "Unexpected error in GetByEmail({folderId},{email}) KeepError {error} Message {message}", folderId, email, ke.Error, ke.Message);
                return BadRequest(ke.Message);
            }
            catch (InvalidOperationException ioe)
            {
                // An InvalidOperationException from the lookup is reported as 409 with the error
                // name DuplicateEmailAddresses, so the caller can tell it apart from not-found and
                // bad-request cases.
                return this.StatusCodeWithContent(System.Net.HttpStatusCode.Conflict, new {Error = "DuplicateEmailAddresses", Message = ioe.Message}); //I'm thinking the database really *should not* contain multiple people in the same container (or in the same hierarchy)
            }
        }

        /// <summary>
        /// Chosen when the query has a card parameter. The number is a long, so a value that does
        /// not parse as a 64-bit integer never reaches this action.
        /// </summary>
        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> GetByActiveCardNumber([FromUri] string folderId, [FromUri] long card)
        {
            try
            {
                var person = await (await Repository).GetPersonByActiveCardAsync(folderId, card);
                return Ok(Mapper.Map<PersonInfo>(person));
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();
                Log.Error(ke, "Unexpected error in GetByActiveCard({folderId},{card}) KeepError {error} Message {message}", folderId, card, ke.Error, ke.Message);
                return BadRequest(ke.Message);
            }
        }

        /// <summary>
        /// Chosen when the query has a recordId parameter. The value is matched against the
        /// RecordId that Post and the batch Post assign to each card from the instance counter.
        /// </summary>
        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> GetByActiveCardRecordId([FromUri] string folderId, [FromUri]int recordId)
        {
            try
            {
                var person = await (await Repository).GetPersonByActiveCardRecordIdAsync(folderId, recordId);
                return Ok(Mapper.Map<PersonInfo>(person));
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();
                Log.Error(ke, "Unexpected error in GetByActiveCardRecordId({folderId},{card}) KeepError {error} Message {message}", folderId, recordId, ke.Error, ke.Message);
                return BadRequest(ke.Message);
            }
        }

        //Note: Named route in order to create link on Post
        [Route("{id}", Name = "getPerson")] 
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            // This is the named route getPerson that Post uses to build the Location header of its
            // 201 response. The read itself is done by the base class GetItem.
            return await GetItem(folderId, id);
        }

        /// <summary>
        /// Validation runs in a fixed order before anything is stored: folder read, note users,
        /// child ids, card record ids, card conflicts, PIN conflicts, then object links. Each
        /// failed check returns at once, so a 409 or 400 means nothing was added. The stored person
        /// is then mapped back, audited and returned as 201.
        /// </summary>
        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] PersonInfo itemInfo)
        {
            try
            {
                var repo = await Repository;
                // The folder read needs Read permission. Its ObjectLinks supply the instance scope
                // that both the card counter and the card conflict check use.
                var folder = await repo.SingleByIdAsync<Folder>(folderId.AsObjectId(), Permission.Read);
                // Single requires exactly one InstanceScope link on the folder. A folder without
                // one throws InvalidOperationException here, which the KeepException handler below
                // does not catch.
                var scopeId = folder.ObjectLinks.Single(x => x.Relation == "InstanceScope").LinkedObjectId;
                //Make sure the user of each note is set to the current user.
                if (itemInfo.Notes?.Any() == true)
                {
                    foreach (var Note in itemInfo.Notes)
                    {
                        // Whatever user the client put on a note is overwritten. The note then
                        // records the caller's common name and id with relation User, so a note
                        // cannot be attributed to someone else.
                        Note.User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" };
                    }
                }

                // Addresses and card assignments are mapped again separately below so their ids
                // can be set on the domain objects that will be stored.
                var item = Mapper.Map<Person>(itemInfo);
                //Set the id's of the children (addresses and card assignments) array so that they are predictable (we need them for audit events)
                if (itemInfo.Addresses != null && itemInfo.Addresses.Any())
                {
                    item.Addresses = Mapper.Map<Address[]>(itemInfo.Addresses);
                    // Each address gets a new ObjectId before storage so the audit event's
                    // AfterData carries the same ids that end up in the database.
                    foreach (var address in item.Addresses) address.Id = ObjectId.GenerateNewId();
                }

                //Set the id and record id's of the card credentials
                if (itemInfo.CardAssignments != null && itemInfo.CardAssignments.Any())
                {
                    item.CardAssignments = Mapper.Map<IEnumerable<CardAssignment>>(itemInfo.CardAssignments).ToArray();
                    foreach (var ca in item.CardAssignments)
                    {
                        ca.Id = ObjectId.GenerateNewId();
                        // Record ids are requested one card at a time, in list order and before
                        // any conflict check runs. For example, a person with two cards makes two
                        // awaited counter calls, and the first card gets the lower value if the
                        // counter grows.
                        ca.RecordId = await repo.GetNextInstanceCounterAsync(scopeId);
                    }

                    //Look for conflicting cards within the instance scope of the target folder (or the folder itself when it has no instance scope)
                    var cardScope1 = folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectId ?? folder.Id;
                    // The stored card assignments are checked, with their new ids and record ids,
                    // against the scope. A non-empty result lists the conflicting numbers and is
                    // returned as a 409 with CardNumbers so the client sees which cards collide.
                    var conflictingCards = (await repo.VerifyCardnumberAvailable(cardScope1, item.CardAssignments)).ToList();
                    if (conflictingCards.Any())
                        return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = KeepExceptionMessages.CardIsAlreadyAssigned.ToString(), Message = "One or more cards are already assigned", CardNumbers = conflictingCards });

                    //test for duplicate pin codes
                    var pins = itemInfo.CardAssignments.Where(x => !String.IsNullOrEmpty(x.PinCode)).Select(x => x.PinCode).Distinct().ToArray();
                    // Only non-empty PIN codes are collected, and Distinct drops repeats within
                    // this one request. Two cards on the same person with PIN 1234 therefore send
                    // a single 1234 to the repository check. The check against existing records is
                    // keyed by folderId, unlike the card check, which uses the scope id.
                    if (pins.Any())
                    {
                        // Any PIN the repository reports as already present rejects the whole
                        // request with 409. The response does not list which PINs clashed.
                        var badPins = await repo.CheckDuplicatePinCodes(folderId, pins);
                        if (badPins.Any())
                            return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = KeepExceptionMessages.DuplicatePinCode.ToString(), Message = "One or more Pin Codes are already assigned" });
                    }
                }

                //Only read the other objects if there are object links in the request.
                if (itemInfo.ObjectLinks?.All(x => x.Relation == "BadgeType" || x.Relation == "AccessLevel") == true)
                {
                    // This branch is taken when ObjectLinks is present and every relation is
                    // BadgeType or AccessLevel. An empty array also passes All and ends up as an
                    // empty link list. Each linked object is read with an AddLink permission named
                    // after its relation, so a missing or forbidden target raises a KeepException
                    // and aborts the add before storage.
                    foreach (var link in itemInfo.ObjectLinks)
                    {
                        //could be any type, so we first read by id (and throw exception when not found) then set it as a link with correct relation (through expando)
                        await repo.SingleByIdAsync<KeepObject>(link.LinkedObjectKey.AsObjectId(), $"AddLink:{link.Relation}");
                    }

                    // The links are rebuilt from the request, keeping the client's CommonName
                    // rather than the name of the object read above. ObjectLinks that are null
                    // skip both branches and leave whatever the mapper produced.
                    item.ObjectLinks = itemInfo.ObjectLinks.Select(x => new ObjectLink
                    {
                        CommonName = x.CommonName,
                        LinkedObjectId = x.LinkedObjectKey.AsObjectId(),
                        Relation = x.Relation
                    }).ToArray();
                }
                else if (itemInfo.ObjectLinks != null)  //someone tried to set an invalid link
                    return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = "ArgumentException", Message = "Object Links are limited to AccessLevel and BadgeType only"});

                // Storage happens only after all checks pass. The returned object, not the
                // request, is mapped back, so the response and the audit data show the stored id
                // and any values the repository set.
                var added = await repo.AddAsync(item, folderId);
                // The audit event that follows is published after the add succeeds and before the
                // response is built. If publishing throws a KeepException, the person stays stored
                // while the caller gets an error response.
                itemInfo = Mapper.Map<PersonInfo>(added);

                //Audit event
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
                    folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                    new ObjectModEventData
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = added.CommonName,
                        Action = WebMethodContext.Post.ToString().ToUpper(),
                        Key = added.Id.ToString(),
                        Href = Request.RequestUri.AbsolutePath,
                        Types = new [] { added.GetType().Name },
                        User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                        AfterData = itemInfo
                    }.ToBsonDocument(),
                    true, false, new[] { added.AsObjectLink(added.GetType().Name), repo.CurrentUser.AsObjectLink("User") });

                // Returns 201 with a Location built from the getPerson route using the folder and
                // the new id. The body is the PersonInfo mapped from the stored person.
                return CreatedAtRoute("getPerson", new {folderId, id = added.Id.ToString() }, itemInfo);
            }
            catch (KeepException ke)
            {
                // The same KeepException ends up as 404, 403 or 400 depending on its Error:
                // ObjectNotFound for a missing folder or link target, PermissionsError for a
                // refused read or link, and anything else as a bad request carrying the error
                // name.
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();
                if (ke.Error == KeepExceptionMessages.PermissionsError)
                    return this.StatusCodeWithContent(HttpStatusCode.Forbidden, new { Error = ke.Error.ToString(), Message = ke.Message });
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = ke.Error.ToString(), Message = ke.Message });
            }

        }

        /// <summary>
        /// Put adds a catch-all handler around the base class PutItem, so any exception, domain or
        /// not, is logged and turned into a 400 with its message.
        /// </summary>
        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri]string folderId, [FromUri]string id, [FromBody] PersonInfo item)
        {
            try
            {
                // PutItem is given the raw PersonInfo. Unlike Post, no note users, child ids or
                // card checks are applied here.
                return await PutItem(folderId, id, item); //NOTE * object links are not affected by this out of the box (currently)
            }
            catch (Exception e)
            {
                Log.Error(e, "Didn't see this coming");
                return BadRequest($"unexpected error posting person {e.Message}");
            }

        }

        /// <summary>
        /// The mobile credential step has four outcomes. A missing config returns 409. An exception
        /// returns 400. A non-matching setting type, a user lookup that reports no success, or a
        /// failed token or removal lets the delete go ahead. Failed token or removal steps publish
        /// a CommandFailed event first.
        /// </summary>
        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            try
            {
                // The person is read with Read permission, not Delete, so this read does not check
                // delete rights. The repository delete below does its own work with folderId and
                // id.
                var repo = await Repository;
                // Mobile credential work runs before the person is deleted and the delete event
                // sent, so a failure below returns an error while the person still exists.
                var item = await repo.SingleByIdAsync<Person>(id.AsObjectId(), Permission.Read);


                // Only people with at least one card whose OrigoCredentialId is above zero go
                // through revocation. Everyone else goes straight to the repository delete.
                if (item.CardAssignments.Any(c => c.OrigoCredentialId > 0)
                )
                {
                    //Revoke any mobile credentials
                    var config = await repo.GetOrigoConfigurationAsync(item.InstanceScopeId);
                    // A missing configuration returns 409 before the person is deleted.
                    if (config == null)
                    {
                        // The configuration is looked up by the person's InstanceScopeId. Without
                        // one the request stops here with a 409 ErrorResponse, and the person is
                        // neither deleted nor announced.
                        return this.StatusCodeWithContent(HttpStatusCode.Conflict, new ErrorResponse
                        {
                            Error = "MissingConfig",
                            Message = "Missing the ORIGO Configuration. Unable to revoke the mobile credential"
                        });

                    }

                    // The type pattern both checks and casts. A Setting of any other type, or
                    // null, skips revocation entirely and the person is deleted without contacting
                    // the service.
                    if (config.Setting is DomainModel.OrigoCustomerConfiguration settings)
                    {
                        //Get the userId to revoke.
                        try {
                            (bool success, long userId, _) = await repo.GetOrigoUserIdForPersonAsync(item);
                            // A lookup that reports no success skips token and removal without any
                            // event, and the delete still proceeds. The third tuple value is
                            // discarded.
                            if (success)
                            { 
                                (bool authSuccess, string accessToken, ErrorResponse failedGetAccessToken) = await _origoMethods.GetAccessTokenAsync(repo, settings, item.InstanceScopeId, false);
                                // The token request passes the repository and the instance scope
                                // along with the settings. The false flag is passed as given.
                                if (authSuccess)
                                {
                                    //Remove the user.
                                    (bool removeSuccess, ErrorResponse failedRemoveReason) = await _origoMethods.RemoveUserAsync(settings, accessToken, userId);
                                    // On success a CommandSent event records the removed user id
                                    // and person id with null Data. On failure a CommandFailed
                                    // event carries the returned ErrorResponse. Both use the Origo
                                    // moniker and link the event to the person.
                                    if (removeSuccess)
                                    { 
                                        // This event goes out under the Lanmerel.Keep.Origo app
                                        // key with a null client device id, unlike the audit
                                        // events that use WebApiAppKey and ClientDeviceId.
                                        await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId,
                                            "Lanmerel.Keep.Origo",
                                            new Moniker() { Namespace = "Lanmerel.Keep.Origo", Nickname = "CommandSent" },
                                            DateTime.UtcNow,
                                            null,
                                            new { Command = "RemoveUser", UserId = userId, ObjectId = item.Id.ToString(), Data = (JObject)null }.ToBsonDocument(), 
                                            true, false,
                                            new[] { item.AsObjectLink("Person") }
                                            );
                                    }
                                    else
                                    {
                                        // The failure is recorded, but the method goes on to
                                        // delete the person, so its stored credential link is gone
                                        // even though removal was refused.
                                        await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId,
                                            "Lanmerel.Keep.Origo",
                                            new Moniker() { Namespace = "Lanmerel.Keep.Origo", Nickname = "CommandFailed" },
                                            DateTime.UtcNow,
                                            null,
                                            new { Command = "RemoveUser", UserId = userId, ObjectId = item.Id.ToString(), Data = failedRemoveReason }.ToBsonDocument(),
                                            true, false,
                                            new[] { item.AsObjectLink("Person") }
                                            );
                                    }
                                }
                                else
                                {
                                    // An authentication failure is recorded as the Authentication
                                    // command. No user id is attached because no removal was
                                    // attempted.
                                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId,
                                        "Lanmerel.Keep.Origo",
                                        new Moniker() { Namespace = "Lanmerel.Keep.Origo", Nickname = "CommandFailed" },
                                        DateTime.UtcNow,
                                        null,
                                        new { Command = "Authentication", Data = failedGetAccessToken }.ToBsonDocument(),
                                        true, false,
                                        new[] { item.AsObjectLink("Person") }
                                        );
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception from the lookup, token, removal or event publishing
                            // ends the request with a 400 named after the exception type. The
                            // person is not deleted in that case.
                            return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new ErrorResponse
                            {
                                Error = e.GetType().Name,
                                Message = e.Message
                            });
                        }

                    }
                }

                // The repository delete returns the removed person, and that value replaces the
                // copy read above, so the event below describes what was actually deleted.
                item = await repo.DeleteObjectAsync<Person>(folderId, id);
                // The mapped copy supplies the Key of the delete event and its BeforeData. The
                // event has no AfterData because nothing remains.
                var mapped = Mapper.Map<PersonInfo>(item);

                //Send delete EVENT and use an object link with the relation that matches the document collection name for fast subscriptions
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
                    folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                    new ObjectModEventData
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = item.CommonName,
                        Action = WebMethodContext.Delete.ToString().ToUpper(),
                        Href = Request.RequestUri.AbsolutePath,
                        Key = mapped.Key,
                        Types = new[] { item.GetType().Name },
                        User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                        BeforeData = mapped
                    }.ToBsonDocument(),
                    true, false, new[] { item.AsObjectLink(item.GetType().Name), repo.CurrentUser.AsObjectLink("User") });

                // Plain 200 with no body. The deleted data reaches others only through the event.
                return Ok();
            }
            catch (KeepException ke)
            {
                // Only KeepException is handled here. It is logged with the folder and error and
                // returned as 400. Errors from the credential block were already handled inside
                // it.
                Log.Error(ke, "Unexpected error in DELETE for PeopleController ({folderId}) KeepError {error} Message {message}", folderId, ke.Error, ke.Message);
                return BadRequest(ke.Message);
            }
        }

        //add a batch of users
        [Route("complex")]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] PersonInfo[] items)
        {
            // Timing starts before validation, so the ElapsedMs in the final summary event covers
            // checks, storage and every per-person event.
            var watch = new Stopwatch();
            watch.Start();
            try
            {
                //1) Check for duplicate Credential numbers w/in the batch.
                if (items.Where(x => x.CardAssignments != null)
                                        .SelectMany(x => x.CardAssignments)      //more performant than using expando to select
                                        .GroupBy(c => c.EncodedCardNumber)
                                        .Any(g => g.Count() > 1) )
                {
                    return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = KeepExceptionMessages.DuplicateCardNumberInBatch.ToString(), Message = "Duplicate card numbers in batch" });
                }

                //2) Give the Items Keys so that we can reference them when doing the audit trail
                foreach (var i in items) i.Key = ObjectId.GenerateNewId().ToString();

                //3) check for duplicate pincodes between people in the batch without hitting the database.
                var pinPairs = items.Where(x => x.CardAssignments != null && x.CardAssignments.Any(a => !String.IsNullOrEmpty(a.PinCode)))
                    .SelectMany(p => p.CardAssignments.Where(x => !String.IsNullOrEmpty(x.PinCode)), (p, c) => new { p.Key, c.PinCode });
                // A PIN counts as a duplicate only when it appears under two different Keys. If A
                // has PIN 11 and B has PIN 11, this is true. If A alone has two cards with PIN 11,
                // every pair shares A's Key and this check passes.
                var anyDup = pinPairs.Any(p => pinPairs.Any(x => x.PinCode == p.PinCode && x.Key != p.Key));
                if (anyDup)
                {
                    return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = KeepExceptionMessages.DuplicatePinCode.ToString(), Message = "Duplicate pincodes in batch" });
                }

                //Ok, try to add this.
                var repo = await Repository;
                // The folder needs exactly one InstanceScope link for the counter and exactly one
                // InInstance link for the summary event. Single throws InvalidOperationException
                // otherwise, which the KeepException handler does not catch.
                var folder = await repo.SingleByIdAsync<Folder>(folderId.AsObjectId(), Permission.Read);
                var scopeId = folder.ObjectLinks.Single(x => x.Relation == "InstanceScope").LinkedObjectId;
                var inInstanceId = folder.ObjectLinks.Single(x => x.Relation == "InInstance").LinkedObjectId;

                var people = new List<Person>();
                foreach (var item in items)
                {
                    //Make sure the user of each note is set to the current user.
                    if (item.Notes?.Any() == true)
                    {
                        foreach (var Note in item.Notes)
                        {
                            // Same rule as single Post: every note is attributed to the caller
                            // regardless of what the client sent.
                            Note.User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, Relation = "User", LinkedObjectKey = repo.CurrentUser.Id.ToString() };
                        }
                    }

                    var person = Mapper.Map<Person>(item);
                    // A new ObjectId is set before storage, so the per-person audit events can
                    // carry ids and Hrefs without reading the people back.
                    person.Id = ObjectId.GenerateNewId();
                    // Null address or card lists become empty arrays, so the loops below and the
                    // card flattening after this loop never see null.
                    person.Addresses = item.Addresses == null ? new Address[0] : Mapper.Map<Address[]>(item.Addresses);
                    foreach (var address in person.Addresses) address.Id = ObjectId.GenerateNewId();

                    person.CardAssignments = item.CardAssignments == null ? new CardAssignment[0] : Mapper.Map<IEnumerable<CardAssignment>>(item.CardAssignments).ToArray();
                    foreach (var ca in person.CardAssignments)
                    {
                        ca.Id = ObjectId.GenerateNewId();
                        // One awaited counter call per card, across the whole batch in item order.
                        // A batch of 3 people with 2 cards each makes 6 sequential calls before
                        // any conflict check.
                        ca.RecordId = await repo.GetNextInstanceCounterAsync(scopeId);
                    }

                    // Null links leave the person as mapped. A list with any other relation skips
                    // this block silently, with no error as in single Post, and the person keeps
                    // whatever links the mapper gave it.
                    if (item.ObjectLinks != null)
                    {
                        if (item.ObjectLinks.All(x => x.Relation == "BadgeType" || x.Relation == "AccessLevel"))
                        {
                            //Use a query instead of reading objects here since some of these objects could be local while other are root objects. The Instance-Scoped repository
                            //provides a query on entire database which most closley represents a "Read for Validate existing object Links".
                            var ids = item.ObjectLinks.Select(x => x.LinkedObjectKey.AsObjectId()).ToArray();
                            // All linked ids are validated with a single query instead of one read
                            // per link. Each link's CommonName is then taken from the stored
                            // object, not from the request.
                            var links = (await repo.SecureQueryFor<KeepObject>(x => ids.Contains(x.Id), Permission.Read)).ToArray();
                            // The count must match exactly. Any requested id the query does not
                            // return shrinks the result and ends the whole batch with 404 before
                            // anything is stored. Listing the same id twice also gives 2 requested
                            // against 1 returned.
                            if (links.Length != item.ObjectLinks.Length)
                            {
                                return NotFound();
                            }

                            person.ObjectLinks = item.ObjectLinks.Select(x => new ObjectLink
                            {
                                CommonName = links.Single(l => l.Id == x.LinkedObjectKey.AsObjectId()).CommonName,
                                LinkedObjectId = x.LinkedObjectKey.AsObjectId(),
                                Relation = x.Relation
                            }).ToArray();
                        }
                    }

                    // Values are parsed from a JSON string into a BsonDocument. On a
                    // FormatException the request item's Metadata is cleared and the person is
                    // still added.
                    if (item.Metadata != null)
                    {
                        try
                        {
                            person.Metadata = item.Metadata.Select(x => new Metadata
                            {
                                Application = x.Application,
                                Values = BsonDocument.Parse(x.Values)
                            }).ToArray();
                        }
                        catch (FormatException)
                        {
                            item.Metadata = null;
                        }
                    }
                    // Nothing has been written yet. People are only collected so that the card and
                    // PIN checks below can see the whole batch at once.
                    people.Add(person);
                }

                //Batch add doesn't check for conflicts in cards before adding all of the cards so we need to check this here unlike single-add where we check for conflicts as a part of the pre-add methods.
                var allCards = people.SelectMany(p => p.CardAssignments).ToArray();
                // Unlike the folder reads above, this falls back to the folder's own id when there
                // is no InstanceScope link. The same scope id, as a string, keys the PIN check
                // below.
                var cardScope = folder.ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope")?.LinkedObjectId ?? folder.Id;
                // Every card in the batch goes to the repository at once. Any card already
                // assigned in the scope rejects the whole batch with 409 and lists the numbers in
                // CardNumbers.
                var allConflictingCards = (await repo.VerifyCardnumberAvailable(cardScope, allCards)).ToList();
                if (allConflictingCards.Any())
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = KeepExceptionMessages.CardIsAlreadyAssigned.ToString(), Message = "one or more cards in the batch are already assigned", CardNumbers = allConflictingCards });

                //Batch add doesn't check for conflicts in pin codes in the batch or between the targeted instance and the batch both of which can and should be checked before the batch add occurs.
                var cpins = await repo.CheckDuplicatePinCodes(cardScope.ToString(), allCards.Where(x => !String.IsNullOrEmpty(x.PinCode)).Select(x => x.PinCode).ToArray());
                // Returned PINs mean a clash with records already stored. The 409 lists them in
                // PinCodes, unlike single Post, which gives no list.
                if (cpins.Any())
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = KeepExceptionMessages.DuplicatePinCode.ToString(), Message = "one or more cards in the batch have a PIN code already in use", PinCodes = cpins });


                // AddManyAsync reports how many were stored. A shortfall is answered with 500, and
                // the people that were stored stay stored without audit events.
                var count = await repo.AddManyAsync(people.ToArray(), folderId);
                if (count != people.Count)
                    return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, "Didn't add as many people as expected");

                //Send an audit event per person, then a single summary event for the batch.
                var batchId = Guid.NewGuid().ToString(); 
                // Counts people whose audit event was published. It feeds ItemsProcessed in the
                // summary and may be below the stored count only if the loop exits early.
                var processed = 0;
                foreach (var p in people)
                {
                    try
                    {
                        var mapped = Mapper.Map<PersonInfo>(p);
                        // Each event carries the shared batchId so consumers can group the
                        // per-person events with the final summary. The second flag is true here
                        // and false in single Post.
                        await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
                            folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                            new ObjectModEventData
                            {
                                ClientDeviceId = ClientDeviceId,
                                CommonName = p.CommonName,
                                Action = WebMethodContext.Post.ToString().ToUpper(),
                                Key = p.Id.ToString(),
                                Href = Request.RequestUri.AbsolutePath,
                                RelatedObjects = new [] { new ObjectLinkItem { CommonName = p.CommonName, Href = mapped.Href, LinkedObjectKey = p.Id.ToString(), Relation = "Person" } },
                                Types = new[] { "Person" },
                                User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                                AfterData = mapped,
                                BatchId = batchId
                            }.ToBsonDocument(),
                            true, true, new[] { p.AsObjectLink("Person"), repo.CurrentUser.AsObjectLink("User") });
                        processed++;
                    }
                    catch (KeepException ke)
                    {
                        // A KeepException during publishing ends the request with 409. All people
                        // are already stored, and those after this one get no audit event and no
                        // summary is sent.
                        return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = ke.Error.ToString(), Message = ke.Message });
                    }
                }

                // The summary is addressed to the InInstance folder id rather than the request
                // folder. It carries batchId, the processed count and the elapsed milliseconds
                // since the stopwatch started.
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
                    inInstanceId.ToString(), WebApiAppKey, new Moniker { Namespace = "KeepApiEvents", Nickname = "BatchPersonAddComplete" }, DateTime.UtcNow, ClientDeviceId,
                    new { BatchId = batchId, ItemsProcessed = processed, ElapsedMs = watch.ElapsedMilliseconds }.ToBsonDocument(),
                    true, false, new[] { repo.CurrentUser.AsObjectLink("User") }); 

                // 201 with a Location from the getAllPeople route and the stored count as body.
                // Ids of the created people are not returned.
                return CreatedAtRoute("getAllPeople", new { folderId }, count);
            }
            catch (KeepException ke)
            {
                // A duplicate moniker on insert is reported as 409. Any other domain error becomes
                // a 400 with the message only.
                if (ke.Error == KeepExceptionMessages.CannotInsertDuplicateMoniker)
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = ke.Error.ToString(), Message = ke.Message }); //I think the auto-logging handles logging of repository errors [already].
                return BadRequest($"{ke.Message}");
            }
        }

        [Route("{id}/user")]
        [HttpGet]
        public async Task<IHttpActionResult> GetUserForPersonAsync([FromUri] string folderId, [FromUri] string id)
        {
            try
            {
                // The repository returns null when the person has no user, which is answered 404.
                // ObjectNotFound, meaning a missing person, also gives 404, so the caller cannot
                // tell the two apart.
                var user = await (await Repository).GetUserForPersonAsync(folderId, id);
                if (user == null)
                    return NotFound();
                return Ok(Mapper.Map<UserInfo>(user));
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();
                // More than one user bound to the person is a 409 so the client can tell it apart
                // from not-found.
                if (ke.Error == KeepExceptionMessages.MultipleUsersForPerson)
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = ke.Error.ToString(), Message = ke.Message });
                Log.Error(ke, "Unexpected error GetUserForPersonAsync {userid}", id);
                return BadRequest($"{ke.Message} - {ke.Error}");
            }
        }

        [Route("{id}/user")]
        [HttpPost]
        public async Task<IHttpActionResult> SetUserForPersonAsync([FromUri] string folderId, [FromUri] string id, [FromBody] string userInfoUrl)
        {
            try
            {
                // The body must be exactly an API path such as /api/f/{24 hex}/users/{24 hex}. The
                // anchors reject a full URL, a query string or a trailing slash. IgnoreCase also
                // admits upper-case hex.
                var regGrabUserId = new Regex(@"^\/api\/f\/(?<folderId>[a-f\d]{24})\/users\/(?<id>[a-f\d]{24})$", RegexOptions.IgnoreCase);
                // A null body makes IsMatch throw ArgumentNullException, which the last handler
                // turns into a 400 rather than this parse message.
                if (!regGrabUserId.IsMatch(userInfoUrl)) return BadRequest("Unable to parse supplied UserInfo URL");
                // Only the id group is used. The folder named inside the URL is not compared with
                // the route folderId.
                var userId = regGrabUserId.Match(userInfoUrl).Groups["id"].Value;

                var repo = await Repository;
                var result = await repo.SetUserForPersonAsync(folderId, id, userId);

                // The repository returns a tuple with the user as Item1 and the person as Item2.
                // The event is built from the instance of the user and links both objects.
                var instance = await repo.GetInstanceOf(result.Item1);
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
                    folderId, WebApiAppKey, new Moniker { Namespace = "KeepApiEvents", Nickname = "SetUserForPerson" }, DateTime.Now, ClientDeviceId,
                    new { Instance = instance, TargetPerson = result.Item2, TargetUser = result.Item1 }.ToBsonDocument(),
                    true, false, new[] { result.Item1.AsObjectLink("TargetUser"), result.Item2.AsObjectLink("Person") });

                return Ok();
            }
            catch (KeepException ke)
            {
                Log.Error(ke, "Unexpected error GetUserForPersonAsync {userid}", id);
                return BadRequest($"{ke.Message} - {ke.Error}");
            }
            catch (ArgumentNullException)
            {
                // Reached when an argument is null, including a null userInfoUrl.
                return BadRequest("Argument cannot be null or empty");
            }
        }

        [Route("{id}/accesslevels")]
        [HttpGet]
        public async Task<IHttpActionResult> GetAccessLevelsForPerson([FromUri] string folderId, [FromUri] string id)
        {
            try
            {
                var repo = await Repository;
                // The result is mapped straight to a list of AccessLevelInfo. Domain errors and
                // any other exception are both logged and returned as 400 with the message.
                var al = await repo.GetAccessLevelsForPersonAsync(folderId, id); //won't be null
                return Ok(Mapper.Map<IEnumerable<AccessLevelInfo>>(al));

            }
            catch (KeepException ke)
            { 
                Log.Error(ke, "Unexpected Domain Error in GetAccessLevelsForPerson({folderId},{id}) KeepError {error} Message {message}", folderId, id, ke.Error, ke.Message );
                return BadRequest($"{ke.Message}");
            }
            catch (Exception e)
            {
                Log.Error(e, "Unexpected Exception in GetAccesslevelsForPerson({folderId},{id}) Message {message}", folderId, id, e.Message );
                return BadRequest($"{e.Message}");
            }
        }

        /// <summary>
        /// The body is an access-level path that must match /api/f/{24 hex}/accesslevels/{24 hex}
        /// exactly. Only the id group is passed on.
        /// </summary>
        [Route("{id}/accesslevels")]
        [HttpPut]
        public async Task<IHttpActionResult> SetAccessLevelForPerson([FromUri] string folderId, [FromUri] string id, [FromBody] string accessLevelHref)
        {
            try
            {
                var regGrabAccessLevelId = new Regex(@"^\/api\/f\/(?<folderId>[a-f\d]{24})\/accesslevels\/(?<id>[a-f\d]{24})$", RegexOptions.IgnoreCase);
                if (!regGrabAccessLevelId.IsMatch(accessLevelHref)) return BadRequest("Unable to parse supplied Access Level Href");
                var accessLevelId = regGrabAccessLevelId.Match(accessLevelHref).Groups["id"].Value;

                var repo = await Repository;
                // The tuple holds the person after the change as Item1 and the person before it as
                // Item3. They become the event's AfterData and BeforeData.
                var result = await repo.SetAccessLevelForPersonAsync(folderId, id, accessLevelId); //beforeData "old" person before adding access level (it returns the person entity for us mapping)
                // This mapping supplies the Href and Key of the RelatedObjects entry. The
                // BeforeData and AfterData are mapped separately inside the event.
                var mapped = Mapper.Map<PersonInfo>(result.Item1);

                //Audit event
                try
                {
                    // Publishing is wrapped separately so an event failure is logged but does not
                    // undo the assignment or change the 200 response.
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
                        folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = result.Item1.CommonName,
                            Action = WebMethodContext.Put.ToString().ToUpper(),
                            Key = result.Item1.Id.ToString(),
                            Href = Request.RequestUri.AbsolutePath,
                            RelatedObjects = new[] { new ObjectLinkItem { CommonName = mapped.CommonName, Relation = "Person", Href = mapped.Href, LinkedObjectKey = mapped.Key } },
                            Types = new[] { "Person", "AccessLevel" },
                            User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                            BeforeData = Mapper.Map<PersonInfo>(result.Item3),
                            AfterData = Mapper.Map<PersonInfo>(result.Item1)
                        }.ToBsonDocument(),
                        true, false, new[] { result.Item1.AsObjectLink(result.Item1.GetType().Name), repo.CurrentUser.AsObjectLink("User") });
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to publish audit event from SetAccessLevelsForPerson. {message}", e.Message);
                }

                return Ok();
            }
            catch (KeepException ke)
            {
                Log.Error(ke, "Unexpected Domain Error in SetAccessLevelsForPerson({folderId},{id}) {accessLevelHref} KeepError {error} Message {message}", folderId, id, accessLevelHref, ke.Error, ke.Message );
                return BadRequest($"{ke.Message}");
            }
            catch (ArgumentNullException)
            {
                // A null accessLevelHref makes the regex throw ArgumentNullException, which lands
                // here as a 400.
                return BadRequest("Arguement cannot be null or empty");
            }
            catch (Exception e)
            {
                Log.Error(e, "Unexpected in SetAccessLevelsForPerson({folderId},{id}) {accessLevelHref}  Message {message}", folderId, id, accessLevelHref, e.Message );
                return BadRequest($"{e.Message}");
            }
        }

        [Route("{id}/accesslevels/{accesslevelId}")]
        [HttpDelete]
        public async Task<IHttpActionResult> DeleteAccessLevelsFromPerson([FromUri] string folderId, [FromUri] string id, [FromUri] string accessLevelId)
        {
            try
            {
                var repo = await Repository;
                // The person is read first with Update permission, so a caller without update
                // rights is stopped before anything is removed. The name and id used in the event
                // come from this read.
                var person = await repo.SingleByIdAsync<Person>(id.AsObjectId(), Permission.Update);

                // The tuple holds the person after removal as Item1 and the removed access level
                // as Item2, so the event needs no extra reads.
                var result = await repo.DeleteAccessLevelFromPersonAsync(folderId, id, accessLevelId);

                //Audit event
                try
                {
                    // As in SetAccessLevelForPerson, event failures are logged and swallowed, so
                    // the 200 below is returned once the removal itself succeeded.
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
                        folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = person.CommonName,
                            Action = WebMethodContext.Delete.ToString().ToUpper(),
                            Key = person.Id.ToString(),
                            Href = Request.RequestUri.AbsolutePath,
                            Types = new[] { "Person", "AccessLevel" },
                            User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                            BeforeData = Mapper.Map<AccessLevelInfo>(result.Item2), //we don't read the access level, the repo method has that for us
                            AfterData = Mapper.Map<PersonInfo>(result.Item1), // the person as it now stands, whose cards the controllers send again
                        }.ToBsonDocument(),
                        true, false, new[] { person.AsObjectLink(person.GetType().Name), repo.CurrentUser.AsObjectLink("User") });
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to publish audit event from DeleteAccessLevelsFromPerson {message}", e.Message);
                }
                return Ok();
            }
            catch (KeepException ke)
            {
                Log.Error(ke, "Unexpected Domain Error in DeleteAccessLevelsFromPerson({folderId},{id}) {accessLevelHref} KeepError {error} Message {message}", folderId, id, accessLevelId, ke.Error, ke.Message );
                return BadRequest($"{ke.Message}");
            }
            catch (Exception e)
            {
                Log.Error(e, "Unexpected in DeleteAccessLevelsFromPerson({folderId},{id}) {accessLevelHref}  Message {message}", folderId, id, accessLevelId, e.Message );
                return BadRequest($"{e.Message}");
            }
        }

        //Get visits where person is a visitor
        [Route("{id}/visiting")]
        public async Task<IHttpActionResult> GetVisitsAsVisitor([FromUri] string folderId, [FromUri] string id, [FromUri] DateTime? dateRangeStarting = null, [FromUri] DateTime? dateRangeEnding = null, [FromUri] int? page = 0, int pageSize = 1000)
        {
            // Set defaults range to today
            if (!dateRangeStarting.HasValue) dateRangeStarting = DateTime.UtcNow.Date;
            // Without a start, the range starts at today's UTC midnight. Without an end, it ends
            // one day after the start. A start of 14:30 with no end therefore covers 14:30 to
            // 14:30 the next day, and no parameters cover today in UTC.
            if (!dateRangeEnding.HasValue) dateRangeEnding = dateRangeStarting.Value.AddDays(1);
            try
            {
                // Visits where the person is the visitor. The nullable page is passed through
                // unchanged alongside the computed date range.
                var visits = await (await Repository).GetVisitsForVisitorAsync(folderId, id, page, pageSize, dateRangeStarting, dateRangeEnding);
                return Ok(Mapper.Map<IEnumerable<VisitInfo>>(visits));


            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();
                return BadRequest($"{ke.Message}");
            }
        }

        //Get visits where person is a host
        [Route("{id}/visitors")]
        public async Task<IHttpActionResult> GetVisitsAsHost([FromUri] string folderId, [FromUri] string id, [FromUri] DateTime? dateRangeStarting = null, [FromUri] DateTime? dateRangeEnding = null, [FromUri] int? page = 0, int pageSize = 1000)
        {
            // Set defaults range to today
            if (!dateRangeStarting.HasValue) dateRangeStarting = DateTime.UtcNow.Date;
            // Same defaults as GetVisitsAsVisitor: UTC midnight today, and an end one day after
            // the start.
            if (!dateRangeEnding.HasValue) dateRangeEnding = dateRangeStarting.Value.AddDays(1);
            try
            {
                // Visits where the person is the host. Errors map the same way: ObjectNotFound
                // gives 404 and other domain errors give 400.
                var visits = await (await Repository).GetVisitsForHostAsync(folderId, id, page, pageSize, dateRangeStarting, dateRangeEnding);
                return Ok(Mapper.Map<IEnumerable<VisitInfo>>(visits));
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();
                return BadRequest($"{ke.Message}");
            }
        }

        /// <summary>
        /// Compares the posted image with the person's stored image of the given category using AWS
        /// Rekognition face comparison. 200 means a match and 409 means not similar.
        /// </summary>
        [Route("{id}/compareimage")]
        [HttpPost]
        public async Task<IHttpActionResult> CompareImage([FromUri]string folderId, [FromUri]string id, [FromUri]string category, [FromBody]ImageInfo image)
        {
            try
            {
                IRepository repo = await Repository;
                // SingleOrDefault gives null when no pointer has the category, which returns 404.
                // Two pointers with the same category throw InvalidOperationException, which the
                // general handler turns into a 400.
                ImagePointer pointer = (await repo.GetImagePointersForObjectAsync(folderId, id)).SingleOrDefault(x => x.Category == category);
                if (pointer == null) return NotFound();

                // The stored image is fetched by the pointer's own folder, which may differ from
                // the route folder. Both byte arrays are wrapped in streams that are disposed with
                // the client when the block ends.
                using (MemoryStream reference = new MemoryStream(await repo.GetImageAsync(pointer.InFolderId.ToString(), pointer.Id.ToString())),
                                    target = new MemoryStream(image.Image))
                using (var rek = new Amazon.Rekognition.AmazonRekognitionClient())
                {
                    // The request asks the service to report only matches at similarity 70 or
                    // above. The stored image is the source and the posted image is the target.
                    Amazon.Rekognition.Model.CompareFacesResponse response = await rek.CompareFacesAsync(new Amazon.Rekognition.Model.CompareFacesRequest
                    {
                        SimilarityThreshold = 70,
                        SourceImage = new Amazon.Rekognition.Model.Image { Bytes = reference },
                        TargetImage = new Amazon.Rekognition.Model.Image { Bytes = target }
                    });

                    // No matches at all falls through to the 409 below.
                    if (response.FaceMatches.Count > 0)
                    {
                        // Every reported match must be strictly above 70, so a match reported at
                        // exactly 70 still leads to 409.
                        if (response.FaceMatches.TrueForAll(x => x.Similarity > 70))
                        {
                            return Ok();
                        }
                    }

                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Message = "Faces are not similar." });
                }
            }
            catch (KeepException ke)
            {
                if (ke.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Message = ke.Message, Error = ke.Error.ToString() });
            }
            catch (Exception e)
            {
                // Any other failure is returned as a 400 named after the exception type, including
                // errors from the face comparison service or a null image body.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Message = e.Message, Error = e.GetType().Name });
            }
        }
    }
}
