/*
 * Manages the card assignments stored in a person's CardAssignments array, addressed as
 * sub-resources of one person in a folder. Every action first loads the person by id. Reads map
 * the stored assignments to CardAssignmentInfo and attach an Href. Writes go through repository
 * calls, then publish an ObjectMod event linking the person and the current user. DELETE expires a
 * card rather than removing it; when the card carries a credential id, it then asks IOrigo for an
 * access token, revokes the credential, and publishes a CommandSent or CommandFailed event with
 * the outcome.
 */
using System.Threading.Tasks;
using System.Web.Http;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.Origo;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep;
using Serilog;
using AutoMapper;
using System.Net;
using MongoDB.Bson;
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Person = Lanmerel.Keep.DomainModel.Person;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// The id segment is the person's id, and cards are addressed by their assignment key beneath
    /// it.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/people/{id}/cards")]
    public class CardAssignmentsController : RepositoryController
    {
        /// <summary>
        /// Used only by the DELETE action, to get an access token and revoke a credential.
        /// </summary>
        private readonly IOrigo _origoMethods;

        public CardAssignmentsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService, IOrigo origoMethods)
            : base(factory, mapper, messageService)
        {
            _origoMethods = origoMethods;
        }

        #region GET methods

        /// <summary>
        /// Lists all assignments of one person, each with an Href built from the route values and
        /// the stored assignment id.
        /// </summary>
        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            try
            {
                var repo = await Repository;
                var person = await repo.SingleByIdAsync<Person>(id.AsObjectId());

                // A person with no assignments, null or empty, gets 200 with no body rather than
                // an empty array.
                if (person.CardAssignments == null || person.CardAssignments.Length == 0)
                {
                    return Ok();
                }

                var cards = Mapper.Map<CardAssignmentInfo[]>(person.CardAssignments);
                // The index pairs each mapped card with the stored assignment at the same
                // position, which relies on the mapped array keeping the source order and length.
                // For folder f1, person p1 and card id c9, the Href is
                // /api/f/f1/people/p1/cards/c9.
                for (var i = 0; i < cards.Length; ++i)
                {
                    cards[i].Href = string.Format("/api/f/{0}/people/{1}/cards/{2}", folderId, id,
                        person.CardAssignments[i].Id);
                }

                return Ok(cards);

            }
            catch (KeepException ex)
            {
                // Only KeepException is caught here; any other exception leaves the action
                // unhandled.
                Log.Error(ex, "Unexpected error in CardAssignmentController.Get.  KeepError:{keepError}", ex.Error);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// The route name getCardAssignment is the target of CreatedAtRoute in Post, so the two
        /// must stay in step.
        /// </summary>
        [Route("{key}", Name = "getCardAssignment")]
        [HttpGet]
        public async Task<IHttpActionResult> Get(string folderId, string id, string key)
        {
            try
            {
                // The key is turned into an ObjectId before any repository call, so it can be
                // compared with the stored assignment ids.
                var cardId = key.AsObjectId();

                var repo = await Repository;
                var person = await repo.SingleByIdAsync<Person>(id.AsObjectId());

                // 404 covers both a person with no assignments array and a key that matches none
                // of them.
                if (person.CardAssignments == null || person.CardAssignments.All(c => c.Id != cardId))
                {
                    return NotFound();
                }

                // The check above guarantees at least one match, so Single fails here only if two
                // assignments share the same id.
                var cardAssignment = person.CardAssignments.Single(x => x.Id == cardId);
                var cardInfo = Mapper.Map<CardAssignmentInfo>(cardAssignment);
                // The Href echoes the key exactly as the caller sent it.
                cardInfo.Href = string.Format("/api/f/{0}/people/{1}/cards/{2}", folderId, id, key);

                return Ok(cardInfo);

            }
            catch (KeepException ex)
            {
                Log.Error(ex, "Unexpected error in CardAssignmentController.Get.  KeepError:{keepError}", ex.Error);
                return BadRequest(ex.Message);
            }
        }

        #endregion GET methods

        #region POST methods

        /// <summary>
        /// Adds a card to the person, returns 201 with the stored item, and records the change as
        /// an ObjectMod event.
        /// </summary>
        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri] string id, [FromBody] CardAssignmentInfo item)
        {
            try
            {
                var repo = await Repository;

                // Get the person object.
                var person = await repo.SingleByIdAsync<Person>(id.AsObjectId());
                var personInfo = Mapper.Map<PersonInfo>(person);

                // Add the card.
                var cardAssignment = Mapper.Map<CardAssignment>(item);
                // The repository returns the new assignment's key. It fills both the Href and the
                // Key of the request item, which is then used as the event's AfterData and the
                // response body.
                var cardKey = await repo.AddCardAssignment(folderId, id, cardAssignment);
                item.Href = string.Format("/api/f/{0}/people/{1}/cards/{2}", folderId, id, cardKey);
                item.Key = cardKey.ToString();

                // The event is published only after the card has been stored. Its CommonName joins
                // the person's name and the display number; for a person named X and card 1234 it
                // reads "X card 1234".
                await EventMessageController.PublishEventAsync(
                    Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker,
                    DateTime.UtcNow, ClientDeviceId,
                    new ObjectModEventData
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = $"{person.CommonName} card {item.DisplayCardNumber}",
                        Action = @"POST",
                        Href = Request.RequestUri.AbsolutePath,
                        Key = item.Key,
                        Types = new[] { "CardAssignment", "Person" },
                        User = new ObjectLinkItem
                        {
                            CommonName = repo.CurrentUser.CommonName,
                            LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                            Relation = @"User",
                        },
                        AfterData = item,
                    }.ToBsonDocument(), false, false,
                    new[]
                    {
                        person.AsObjectLink("Person"),
                        repo.CurrentUser.AsObjectLink("User")
                    });

                // The route values folderId, id and key match the parameter names of the
                // getCardAssignment route, so the Location header resolves to the new card.
                return CreatedAtRoute("getCardAssignment", new { folderId = folderId, id = id, key = cardKey }, item);
            }
            catch (KeepException ex)
            {
                // An already-assigned card maps to 409 Conflict with the error name. Every other
                // KeepException is logged and returned as 400.
                if (ex.Error == KeepExceptionMessages.CardIsAlreadyAssigned)
                {
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new { Error = ex.Error.ToString(), ex.Message });
                }

                Log.Error(ex, "KeepException in CardAssignmentsController.POST  KeepError:{keepError}", ex.Error);
                return BadRequest(ex.Message);
            }
            catch (Exception x)
            {
                // Unlike the camera controller, unexpected failures here also return 400, not 500.
                Log.Error(x, $"Unexpected exception in {nameof(CardAssignmentsController)}.{nameof(Post)}");
                return BadRequest(x.Message);
            }
        }

        /// <summary>
        /// Bumps a stored use counter through the repository alone. No event is published and
        /// nothing is logged.
        /// </summary>
        [Route("{cardAssignmentKey}/incrementusecount")]
        [HttpPut]
        public async Task<IHttpActionResult> IncrementUseCount([FromUri] string folderId, [FromUri] string id, [FromUri] string cardAssignmentKey)
        {
            try
            {
                var repo = await Repository;

                await repo.UpdateCardUseCount(folderId, id, cardAssignmentKey);

                return Ok();
            }
            catch (KeepException ex)
            {
                // An ObjectNotFound error becomes 404. Other domain errors become 400 with the
                // error name and message.
                return ex.Error == KeepExceptionMessages.ObjectNotFound
                    ? (IHttpActionResult)base.NotFound()
                    : this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = ex.Error.ToString(), ex.Message });
            }
            catch (Exception ex)
            {
                // Any other exception also becomes 400, with its type name as Error.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new { Error = ex.GetType().Name, ex.Message });
            }
        }

        /// <summary>
        /// Replaces one card assignment with the request body, then publishes an ObjectMod event
        /// holding the before and after states.
        /// </summary>
        [Route("{cardAssignmentKey}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromUri] string cardAssignmentKey, [FromBody] CardAssignmentInfo item)
        {
            try
            {
                var repo = await Repository;

                // Get the person object, and card in BeforeState
                var person = await repo.SingleByIdAsync<Person>(id.AsObjectId());
                var personInfo = Mapper.Map<PersonInfo>(person);
                // The before state is located by Key in the mapped PersonInfo. If no card matches,
                // Single throws, and the general catch below turns that into 400 rather than 404.
                var beforeData = personInfo.CardAssignments.Single(x => x.Key == cardAssignmentKey);

                // Convert to domain model
                if (beforeData.RecordId != null)
                {
                    // When the stored RecordId is null, the client's value passes through
                    // unchanged.
                    item.RecordId = beforeData.RecordId; // Don't let anyone else update this value.
                }

                var cardAssignment = Mapper.Map<CardAssignment>(item);

                // Update the card
                await repo.UpdateCardAssignment(folderId, id, cardAssignmentKey, cardAssignment);

                // BeforeData is the card as mapped before the update, and AfterData is the request
                // item after its RecordId was forced to the stored value.
                await EventMessageController.PublishEventAsync(
                    Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker,
                    DateTime.UtcNow, ClientDeviceId,
                    new ObjectModEventData
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = person.CommonName,
                        Action = @"PUT",
                        Href = Request.RequestUri.AbsolutePath,
                        Key = person.Id.ToString(), // This should be key of the resource updated with the PUT, NOT the subitem
                        RelatedObjects = new[]
                        {
                            new ObjectLinkItem
                            {
                                // The related-object link is built from the PersonInfo mapping,
                                // while the Person link in the final array comes from the domain
                                // object.
                                CommonName = personInfo.CommonName,
                                Href = personInfo.Href,
                                LinkedObjectKey = personInfo.Key,
                                Relation = "Person",
                            }
                        },
                        Types = new[] { "CardAssignment", "Person" },
                        User = new ObjectLinkItem
                        {
                            CommonName = repo.CurrentUser.CommonName,
                            LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                            Relation = @"User",
                        },
                        BeforeData = beforeData,
                        AfterData = item,
                    }.ToBsonDocument(), false, false,
                    new[]
                    {
                        person.AsObjectLink("Person"),
                        repo.CurrentUser.AsObjectLink("User")
                    });

                // A successful update returns 200 with no body.
                return Ok();
            }
            catch (KeepException ex)
            {
                Log.Error(ex, "Unexpected error in CardAssignmentsController.Put.  KeepError:{keepError}", ex.Error);
                return BadRequest(ex.Message);
            }
            catch (Exception x)
            {
                Log.Error(x, $"Really unexpected exception here in the PUT of {nameof(CardAssignmentsController)}");
                return BadRequest(x.Message);
            }
        }


        /// <summary>
        /// DELETE keeps the assignment but ends it: a card that expires in the future gets
        /// ExpiresOn set to now, and any credential id then triggers a revocation.
        /// </summary>
        [Route("{cardAssignmentKey}")]
        [HttpDelete]
        public async Task<IHttpActionResult> ExpireCardAsync(string folderId, string id, string cardAssignmentKey)
        {
            try
            {
                var repo = await Repository;

                var person = await repo.SingleByIdAsync<Person>(id.AsObjectId());
                var personInfo = Mapper.Map<PersonInfo>(person);
                // SingleOrDefault lets a missing card produce 404 instead of an exception.
                var cardAssignment = person.CardAssignments.SingleOrDefault(c => c.Id == cardAssignmentKey.AsObjectId());

                if (cardAssignment == null)
                {
                    return NotFound();
                }

                // beforeData is mapped before ExpiresOn is changed, so the event shows the old
                // expiry and afterData shows the new one.
                var beforeData = Mapper.Map<CardAssignmentInfo>(cardAssignment);
                // A card expiring tomorrow is cut to now, stored, and reported. A card whose
                // expiry has already passed is left as it is, and no ObjectMod event is sent.
                if (cardAssignment.ExpiresOn > DateTime.UtcNow)
                {
                    cardAssignment.ExpiresOn = DateTime.UtcNow;
                    var afterData = Mapper.Map<CardAssignmentInfo>(cardAssignment);

                    await repo.UpdateCardAssignment(folderId, id, cardAssignmentKey, cardAssignment);

                    await EventMessageController.PublishEventAsync(
                        Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker,
                        DateTime.UtcNow, ClientDeviceId,
                        new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = person.CommonName,
                            Action = @"DELETE",
                            Href = Request.RequestUri.AbsolutePath,
                            Key = person.Id.ToString(), // This should be key of the resource updated with the PUT, NOT the subitem
                            RelatedObjects = new[]
                        {
                            new ObjectLinkItem
                            {
                                CommonName = personInfo.CommonName,
                                Href = personInfo.Href,
                                LinkedObjectKey = personInfo.Key,
                                Relation = "Person"
                            }
                        },
                            Types = new[] {"CardAssignment", "Person"},
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = @"User"
                            },
                            BeforeData = beforeData,
                            AfterData = afterData,
                        }.ToBsonDocument(), false, false,
                        new[]
                        {
                        person.AsObjectLink("Person"),
                        repo.CurrentUser.AsObjectLink("User")
                        });
                }

                // This block runs whether or not the expiry was just changed, so repeating the
                // DELETE on an expired card retries the revocation.
                if (cardAssignment.OrigoCredentialId > 0)
                {
                    // Look for a configuration for this folder
                    var config = await repo.GetOrigoConfigurationAsync(person.InstanceScopeId);
                    // The expiry has already been stored and published by this point, so a 409 for
                    // a missing configuration does not undo it.
                    if (config == null)
                    {
                        return this.StatusCodeWithContent(HttpStatusCode.Conflict, new ErrorResponse
                        {
                            Error = "MissingConfig",
                            Message = "Missing the ORIGO Configuration",
                        });
                    }

                    // If the setting has any other type, revocation is skipped and the action
                    // still returns 200.
                    if (config.Setting is DomainModel.OrigoCustomerConfiguration settings)
                    {
                        // Revoke ORIGO credential
                        try
                        {
                            // The tuple holds a success flag, the token, and the failure reason
                            // used when the flag is false.
                            var (successGetAccessToken, accessToken, failedGetAccessToken) = await _origoMethods.GetAccessTokenAsync(repo, settings, person.InstanceScopeId);
                            if (successGetAccessToken)
                            {
                                // beforeData carries the same credential id as the stored
                                // assignment, mapped before the expiry change.
                                var (success, failedRevokeReason) = await _origoMethods.RevokeCredentialAsync(settings, accessToken, beforeData.OrigoCredentialId);
                                // The CommandSent event records the revoked credential and the
                                // encoded card number, with a null Response and no client device
                                // id. It links only the person.
                                if (success)
                                {
                                    // Send Origo command in message
                                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
                                        folderId, WebApiAppKey,
                                        new DomainModel.Moniker
                                        {
                                            Namespace = @"Lanmerel.Keep.Origo",
                                            Nickname = @"CommandSent",
                                        },
                                        DateTime.UtcNow, null,
                                        new
                                        {
                                            Name = @"RevokeCredential",
                                            beforeData.OrigoCredentialId,
                                            beforeData.EncodedCardNumber,
                                            Response = (JObject)null,
                                        }.ToBsonDocument(), false, false,
                                        new[]
                                        {
                                            person.AsObjectLink("Person"),
                                        });
                                }
                                else
                                {
                                    // A refused revocation is recorded as CommandFailed with the
                                    // reason returned by RevokeCredentialAsync. The request still
                                    // ends in 200.
                                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService,
                                        folderId, WebApiAppKey,
                                        new DomainModel.Moniker
                                        {
                                            Namespace = @"Lanmerel.Keep.Origo",
                                            Nickname = @"CommandFailed",
                                        },
                                        DateTime.UtcNow, null,
                                        new
                                        {
                                            Name = @"RevokeCredential",
                                            beforeData.OrigoCredentialId,
                                            beforeData.EncodedCardNumber,
                                            Failure = failedRevokeReason,
                                        }.ToBsonDocument(), false, false,
                                        new[]
                                        {
                                            person.AsObjectLink("Person"),
                                        });
                                }
                            }
                            else
                            {
                                // A failed token request is recorded as CommandFailed with the
                                // token failure reason, and no revocation is attempted.
                                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId,
                                    WebApiAppKey,
                                    new DomainModel.Moniker
                                    {
                                        Namespace = @"Lanmerel.Keep.Origo",
                                        Nickname = @"CommandFailed",
                                    },
                                    DateTime.UtcNow, null,
                                    new
                                    {
                                        Name = @"RevokeCredential",
                                        beforeData.OrigoCredentialId,
                                        beforeData.EncodedCardNumber,
                                        Failure = failedGetAccessToken,
                                    }.ToBsonDocument(), false, false,
                                    new[]
                                    {
                                        person.AsObjectLink("Person"),
                                    });
                            }
                        }
                        catch (Exception x)
                        {
                            // Exceptions from the token, revoke or publish calls stop here with
                            // 400 and the exception type name. They are not logged, because the
                            // outer catch never sees them.
                            return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new ErrorResponse
                            {
                                Error = x.GetType().Name,
                                Message = x.Message,
                            });
                        }
                    }
                }

                // 200 is returned both after a fresh expiry and for a card that was already
                // expired.
                return Ok();
            }
            catch (KeepException ex)
            {
                // Domain errors from loading, updating or publishing are logged and returned as
                // 400.
                Log.Error(ex, "Unexpected error in CardAssignmentsController.Put.  KeepError:{keepError}", ex.Error);
                return BadRequest(ex.Message);
            }
            catch (Exception x)
            {
                // Any other exception in the action is logged and also returned as 400.
                Log.Error(x, $"Really unexpected exception here in the PUT of {nameof(CardAssignmentsController)}");
                return BadRequest(x.Message);
            }
        }
        #endregion DELETE methods

    }
}
