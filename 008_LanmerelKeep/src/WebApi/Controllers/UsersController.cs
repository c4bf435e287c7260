/*
 * Serves the user endpoints within a folder. Read, update and delete hand off to the shared
 * BaseCrudController helpers. Creating a user stores it, grants it Read and Update rights on
 * itself through the web API app, then publishes an audit event. The password, group and person
 * endpoints call dedicated repository methods and turn KeepException error codes into HTTP status
 * codes. Each action awaits the Repository task before it uses the repository.
 */
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using AutoMapper;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using Serilog;
using MongoDB.Bson;
using System.Net;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Every route carries folderId, and each action passes it on to the repository or to the base
    /// helpers.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/users")]
    public class UsersController : BaseCrudController<User, UserInfo>
    {
        public UsersController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService)
        {
        }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            return await GetItems(folderId, true);
        }

        /// <summary>
        /// Post refers to this route name in CreatedAtRoute to build the Location header of the new
        /// user.
        /// </summary>
        [Route("{id}", Name = "getUser")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            return await GetItem(folderId, id);
        }

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] UserInfo itemInfo)
        {
            try
            {
                var repo = await Repository;
                // The domain User is stored, and AddAsync returns the stored result; its Id is
                // used later for the Location header.
                var item = Mapper.Map<User>(itemInfo);
                var result = await repo.AddAsync(item, folderId);

                // Need to set up ORs for this User
                var app = await repo.OpenGetByPredicateAsync<App>(x => x.ApiKey == WebApiAppKey);
                // Rights apply to the user and its own credential (both links point to `item`),
                // and are tied to the App whose ApiKey matches WebApiAppKey.
                await repo.AddAsync(new OperationRight()
                {
                    CommonName = "Read/Update on the user",
                    Actions = new string[] { "Read", "Update" },
                    Enabled = true,
                    GrantType = DomainModel.GrantTypes.Grant,
                    System = "User",
                    ObjectLinks = new ObjectLink[]{
                        item.AsObjectLink("Credential"),
                        item.AsObjectLink("AppliesTo"),
                        app.AsObjectLink("Application")
                    }
                }, folderId);

                // itemInfo is rebuilt from the stored result, so the audit event's AfterData shows
                // what was saved rather than what the client sent.
                itemInfo = Mapper.Map<UserInfo>(result);
                // A publish failure is only logged; the user and its rights stay created and the
                // client still gets 201.
                try
                {
                    // The event payload is serialized to BSON, and the two trailing links attach
                    // the new user and the user making the call.
                    await EventMessageController.PublishEventAsync(Mapper,repo,
                        this.MessageService,
                        folderId,
                        WebApiAppKey,
                        this.ObjectModMoniker,
                        DateTime.UtcNow,
                        this.ClientDeviceId,
                        new ObjectModEventData()
                        {
                            ClientDeviceId = this.ClientDeviceId,
                            CommonName = item.CommonName,
                            Action = "POST",
                            Key = item.Id.ToString(),
                            Href = this.Request.RequestUri.AbsolutePath,
                            Types = new[] { item.GetType().Name },
                            User = new ObjectLinkItem()
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            AfterData = itemInfo
                        }.ToBsonDocument(),
                      true,
                      false,
                      item.AsObjectLink(item.GetType().Name),
                      repo.CurrentUser.AsObjectLink("User"));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to publish audit event from PostItem. {message}", ex.Message);
                }
                // Returns 201 with a Location built from the getUser route, for example
                // api/f/{folderId}/users/{new id}.
                return CreatedAtRoute("getUser", new { folderId = folderId, id = result.Id.ToString() }, Mapper.Map<UserInfo>(result));
            }
            catch (KeepException keepEx)
            {
                // Only KeepException is translated; any other exception leaves the action
                // unhandled.
                if (keepEx.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else if (keepEx.Error == KeepExceptionMessages.CannotInsertDuplicateUser
                    || keepEx.Error == KeepExceptionMessages.UsernameCannotBeNull)
                {
                    // A duplicate user or a missing username becomes 409, with the error code
                    // given as its name.
                    return Extensions.StatusCodeWithContent(this, HttpStatusCode.Conflict, new { Error = keepEx.Error.ToString(), Message = keepEx.Message });
                }
                else
                {
                    // Any other KeepException becomes 400 with the error and the message.
                    return Extensions.StatusCodeWithContent(this, HttpStatusCode.BadRequest, new { Error = keepEx.Error, Message = keepEx.Message });
                }
            }
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] UserInfo itemInfo)
        {
            return await PutItem(folderId, id, itemInfo);
        }

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            return await DeleteItem(folderId, id);
        }

        /// <summary>
        /// keepTFA comes from the query string, defaults to true, and is passed straight to
        /// ChangePasswordAsync.
        /// </summary>
        [Route("{id}/password")]
        [HttpPost]
        public async Task<IHttpActionResult> SetPassword([FromUri] string folderId, [FromUri] string id,  [FromBody] string newPassword, [FromUri] bool keepTFA = true)
        {
            try
            {
                var repo = await this.Repository;
                // The result is a pair: Item1 is the person, which may be null (hence the `?.`
                // below), and Item2 is the user.
                var result = await repo.ChangePasswordAsync(id, newPassword, keepTFA);
                // The instance found for the user is included in the event payload.
                var instance = await repo.GetInstanceOf(result.Item2);

                // Unlike Post, publishing is not wrapped. A KeepException from it reaches the
                // catch below, and other exceptions propagate after the password has changed. The
                // timestamp is local time here, where the other events use UtcNow.
                await EventMessageController.PublishEventAsync(Mapper, repo,
                       this.MessageService,
                       folderId,
                       WebApiAppKey,
                       new Moniker()
                       {
                           Namespace = "KeepApiEvents",
                           Nickname = "SetPasswordForUser"
                       },
                       DateTime.Now,
                       this.ClientDeviceId,
                       new
                       {
                           Instance = instance,
                           TargetPerson = result.Item1,
                           TargetUser = result.Item2
                       }.ToBsonDocument(),
                     true,
                     false,
                     new[] { result.Item1?.AsObjectLink("Person"), result.Item2.AsObjectLink("TargetUser") }.Where(x => x != null).ToArray());

                // Returns 200 without a body.
                return Ok();
            }
            catch (KeepException keepEx)
            {
                if (keepEx.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else if (keepEx.Error == KeepExceptionMessages.IncorrectPassword
                    || keepEx.Error == KeepExceptionMessages.UserCannotChangePassword
                    || keepEx.Error == KeepExceptionMessages.PasswordDoesNotMeetMinimumLength
                    || keepEx.Error == KeepExceptionMessages.PasswordDoesNotMeetComplexityRule
                    || keepEx.Error == KeepExceptionMessages.PasswordRecentlyUsed
                    )
                {
                    // Every password policy error returns 409 with one fixed message, so the
                    // client sees the specific rule only through the Error code.
                    return Extensions.StatusCodeWithContent(this, HttpStatusCode.Conflict, new ErrorResponse()
                    {
                        Error = keepEx.Error.ToString(),
                        Message = "Unable to change password due to password policy"
                    });
                }

                // Other KeepExceptions return 400 with the exception message.
                return BadRequest($"{keepEx.Message}");
            }
        }

        [Route("{id}/groups")]
        [HttpPost]
        public async Task<IHttpActionResult> AddUserToGroup( [FromUri] string folderId, [FromUri] string id, [FromBody] string groupHref )
        {
            // The group id is the last path segment of the href. For example, "api/f/x/groups/5f1"
            // gives "5f1". A null body gives null.
            var groupId = groupHref?.Split('/').LastOrDefault();
            if(groupId == null)
            {
                return BadRequest("Missing id for Group");
            }
            else if(groupId == ObjectId.Empty.ToString())
            {
                // An id equal to ObjectId.Empty's string counts as no group, so it returns 200
                // without calling the repository.
                return Ok();
            }
            
            // No KeepException handling and no audit event here, unlike removal.
            await (await this.Repository).AddUserToGroupAsync(folderId, id, groupId);
            return Ok();
        }

        [Route("{id}/groups/{groupId}")]
        [HttpDelete]
        public async Task<IHttpActionResult> RemoveUserFromGroup([FromUri] string folderId, [FromUri] string id, [FromUri] string groupId)
        {
            var repo = await Repository;
            // The repository returns the user after removal, and the audit event describes that
            // user.
            var item = await repo.RemoveUserFromGroupAsync(folderId, id, groupId);
            var itemInfo = Mapper.Map<UserInfo>(item);
                try
                {
                    // The event is recorded as a DELETE on both the user and group types, with the
                    // updated user as AfterData.
                    await EventMessageController.PublishEventAsync(Mapper, repo,
                        this.MessageService,
                        folderId,
                        WebApiAppKey,
                        this.ObjectModMoniker,
                        DateTime.UtcNow,
                        this.ClientDeviceId,
                        new ObjectModEventData()
                        {
                            ClientDeviceId = this.ClientDeviceId,
                            CommonName = item.CommonName,
                            Action = "DELETE",
                            Key = item.Id.ToString(),
                            Href = this.Request.RequestUri.AbsolutePath,
                            Types = new[] { item.GetType().Name, "Group"},
                            User = new ObjectLinkItem()
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            AfterData = itemInfo
                        }.ToBsonDocument(),
                      true,
                      false,
                      item.AsObjectLink(item.GetType().Name),
                      repo.CurrentUser.AsObjectLink("User"));
                }
                catch (Exception ex)
                {
                    // A publish failure is logged, and the removal still answers 200.
                    Log.Error(ex, "Failed to publish audit event from RemoveUserFromGroup. {message}", ex.Message);
                }
            return Ok();
        }

        [Route("{id}/groups")]
        [HttpGet]
        public async Task<IHttpActionResult> GetGroupsForUser([FromUri] string folderId, [FromUri] string id )
        {
            try
            {
                // Each group returned is mapped to GroupInfo. A KeepException is logged and
                // returned as 400 with its message and error code.
                var data = await (await Repository).GetGroupsForUserAsync(folderId, id);
                return Ok(Mapper.Map<System.Collections.Generic.IEnumerable<GroupInfo>>(data));
            }
            catch (KeepException keepEx)
            {
                Log.Error(keepEx, "Unexpected error getting groups for user {userid}", id);
                return BadRequest($"{keepEx.Message} - {keepEx.Error}");
            }
        }

        [Route("{id}/person")]
        [HttpGet]
        public async Task<IHttpActionResult> GetPersonForUser([FromUri] string folderId, [FromUri] string id)
        {
            try
            {
                // Same pattern as groups: the person is mapped to PersonInfo, and a KeepException
                // is logged and turned into 400.
                var data = await (await Repository).GetPersonForUserAsync(folderId, id);
                return Ok(Mapper.Map<PersonInfo>(data));
            }
            catch (KeepException keepEx)
            {
                Log.Error(keepEx, "Unexpected error GetPesonForUser {personId}", id);
                return BadRequest($"{keepEx.Message} - {keepEx.Error}");
            }
        }
    }
}
