/*
 * Exposes a folder's instance settings over HTTP. GET reads them through the repository and maps
 * them to InstanceSettingsInfo. PUT maps the body back to the domain type, stores it, then
 * publishes an object-modification event that carries before and after snapshots. Each action
 * first awaits the inherited Repository task. A failed event publish is only logged, so a stored
 * PUT still answers 200.
 */
namespace Lanmerel.Keep.WebApi.Controllers
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Web.Http;

    using AutoMapper;

    using Lanmerel.Keep.DomainModel;
    using Lanmerel.Keep.WebApi.Model;

    using MongoDB.Bson;

    using Serilog;

    /// <summary>
    /// Both actions use the bare prefix, so GET and PUT on the same folder URL differ only by HTTP
    /// verb.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/settings")]
    public class InstanceSettingsController : RepositoryController
    {
        public InstanceSettingsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService)
        {
        }

        [Route, HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            try
            {
                var repo = await this.Repository.ConfigureAwait(false);
                var data = await repo.GetInstanceSettings(folderId).ConfigureAwait(false);
                return this.Ok(this.Mapper.Map<InstanceSettingsInfo>(data));
            }
            catch (KeepException e)
            {
                // Only ObjectNotFound becomes 404; every other KeepException is logged and
                // answered with 500. Exception types other than KeepException are not caught here.
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return this.NotFound();
                }

                Log.Error(e, "Failed to get Instance Settings @{error} {message}", e.Error, e.Message);
                return this.InternalServerError(e);
            }
        }

        [Route, HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromBody] InstanceSettingsInfo instanceSettingsInfo)
        {
            try
            {
                var repo = await this.Repository.ConfigureAwait(false);
                var data = this.Mapper.Map<InstanceSettings>(instanceSettingsInfo);
                // The write returns a pair: Item1 feeds BeforeData and Item2 feeds AfterData
                // below, and Item2 is also the object linked to the event.
                var result = await repo.SetInstanceSettings(folderId, data).ConfigureAwait(false);

                // The publish has its own try so that a publishing failure cannot turn an already
                // stored change into an error response.
                try
                {
                    // Links the written settings, with its runtime type name as the relation, and
                    // the current user, with the relation "User".
                    var links = new[]
                    {
                        result.Item2.AsObjectLink(result.Item2.GetType().Name),
                        repo.CurrentUser.AsObjectLink("User")
                    };

                    // The event Key is the folder id, matching how this route addresses settings
                    // by folder rather than by a settings object id.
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
                            CommonName = result.Item1.CommonName,
                            Action = "PUT",
                            Key = folderId,
                            Href = this.Request.RequestUri.AbsolutePath,
                            Types = new[]
                            {
                                result.Item1.GetType().Name
                            },
                            User = new ObjectLinkItem
                            {
                                CommonName = repo.CurrentUser.CommonName,
                                LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                Relation = "User"
                            },
                            BeforeData = this.Mapper.Map<InstanceSettingsInfo>(result.Item1),
                            AfterData = this.Mapper.Map<InstanceSettingsInfo>(result.Item2)
                        }.ToBsonDocument(),
                        true,
                        false,
                        links.ToArray()).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to publish audit event from PostItem. {message}", e.Message);
                }

                return this.Ok();
            }
            catch (KeepException e)
            {
                // PUT has no not-found branch, so any KeepException from the write is logged and
                // answered with 500.
                Log.Error(e, "Failed to get Instance Settings @{error} {message}", e.Error, e.Message);
                return this.InternalServerError(e);
            }
        }
    }
}
