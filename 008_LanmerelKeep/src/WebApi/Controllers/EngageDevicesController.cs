/*
 * Exposes two PUT actions shared by the Engage IP gateway and Engage reader routes: one writes a
 * device's last-updated timestamp and one writes its version string. Both get the repository by
 * awaiting the inherited Repository before calling it. After a version change, the previous and
 * new device states returned by the repository are published as an audit event with links to the
 * device and the current user. Repository KeepExceptions become 400 responses, while a failed
 * audit publish is only logged.
 */
using Lanmerel.Keep.DomainModel;
using Serilog;
using System;
using System.Threading.Tasks;
using System.Web.Http;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System.Linq;
using AutoMapper;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// The regex constraint admits only the literal segments ipgateways or engagereaders, so both
    /// device kinds reach the same two actions.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/{engagedevice:regex(ipgateways|engagereaders)}")]
    public class EngageDevicesController : RepositoryController
    {
        public EngageDevicesController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }
         
        //PUT: {engagedevice}/id/lastupdatedon
        [Route("{id}/lastupdatedon"), HttpPut]
        public async Task<IHttpActionResult> SetLastUpdatedOn([FromUri]string folderId, [FromUri]string id, [FromUri]string engagedevice, [FromBody]DateTime lastUpdatedOn)
        {
            try
            {
                var repo = await Repository;
                // The type argument is the base EngageDevice, whichever of the two route segments
                // matched.
                await repo.SetLastUpdatedOn<EngageDevice>(folderId, id, lastUpdatedOn);
                return Ok();

            }
            catch (KeepException e)
            {
                // Only KeepException is caught here, so any other exception leaves this action
                // unhandled.
                Log.Error(e, "Unexpected error in Setting LastUpdatedOn  KeepError:{keepError}", e.Error);
                return BadRequest(e.Message);
            }
        }

        //PUT: {engagedevice}/id/version
        [Route("{id}/version"), HttpPut]
        public async Task<IHttpActionResult> SetVersion([FromUri]string folderId, [FromUri]string id, [FromUri]string engagedevice, [FromBody]string version)
        {
            try
            {
                var repo = await Repository;
                (var before, var after) = await repo.SetVersionAsync(folderId, id, version);

                // By this point the version is already stored, so this inner try keeps an audit
                // failure from turning a completed update into an error response.
                try
                {
                    // The event is linked to the changed device, named by its runtime type, and to
                    // the user who made the change.
                    var links = new[]
                    {
                        before.AsObjectLink(before.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    };

                    // The payload holds the before and after states, both mapped to BaseInfo so
                    // consumers can compare them, and is serialized with ToBsonDocument;
                    // permission checks and push are not bypassed.
                    await EventMessageController.PublishEventAsync(
                        Mapper,
                        repo,
                        this.MessageService,
                        folderId,
                        WebApiAppKey,
                        ObjectModMoniker,
                        occurredOn: DateTime.UtcNow,
                        clientDeviceId: ClientDeviceId,
                        data: new ObjectModEventData
                        {
                            ClientDeviceId = ClientDeviceId,
                            CommonName = before.CommonName,
                            Action = "PUT",
                            Key = id,
                            Href = base.Request.RequestUri.AbsolutePath,
                            Types = new[] { after.GetType().Name },
                            User = new ObjectLinkItem { CommonName = repo.CurrentUser.CommonName, LinkedObjectKey = repo.CurrentUser.Id.ToString(), Relation = "User" },
                            BeforeData = Mapper.Map<BaseInfo>(before),
                            AfterData = Mapper.Map<BaseInfo>(after),
                        }.ToBsonDocument(),
                        objectLinks: links.ToArray()
                    , bypassPermissions: false, bypassPush: false);

                    return Ok();
                }
                catch (Exception ex)
                {
                    // A publish error is logged and the request still returns 200, because the
                    // version change itself succeeded.
                    Log.Error(ex, "Failed to publish audit event from PUT SetVersion for EngageDevice. {message}", ex.Message);
                    return Ok();
                }
            }
            catch (KeepException e)
            {
                // A KeepException from the repository means nothing was published, and the client
                // receives the exception message as a 400.
                Log.Error(e, "Unexpected error in Setting Versions  KeepError:{keepError}", e.Error);
                return BadRequest(e.Message);
            }
        }
    }
}
