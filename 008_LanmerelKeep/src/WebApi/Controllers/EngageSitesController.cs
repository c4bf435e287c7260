/*
 * Exposes REST endpoints for Engage sites held under a folder, keeping each local record in step
 * with a remote Engage service called through Flurl with basic-auth credentials from
 * EngageHelpers. Reads go straight to the base CRUD helpers; create, rename and delete call the
 * remote service first and only then touch the local store, so a remote HTTP failure leaves local
 * data as it was. Create also takes a lock for the folder and type, and refuses a second site
 * under the same instance. Create, invite, rename and delete then publish an audit event, and a
 * failed publish is only logged and never changes the HTTP result.
 */
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.EngageModel;
using Lanmerel.Keep.WebApi.Helpers;
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using Flurl.Http;
using MongoDB.Bson;
using MongoDB.Driver.Linq;
using Serilog;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// The folderId segment in this prefix binds to the folderId parameter of every action below,
    /// so each route is scoped to one folder.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/engagesites")]
    public class EngageSitesController : BaseCrudController<EngageSite, EngageSiteInfo>
    {
        public EngageSitesController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService) { }

        [Route()]
        [HttpGet()]
        public async Task<IHttpActionResult> Get([FromUri]string folderId)
        {
            // Listing is left entirely to the base controller; no remote call is made for reads.
            return await GetItems(folderId);
        }

        /// <summary>
        /// The route name here is the one Post passes to PostItem.
        /// </summary>
        [Route("{id}", Name = "getEngageSite")]
        [HttpGet()]
        public async Task<IHttpActionResult> Get([FromUri]string folderId, [FromUri]string id)
        {
            return await GetItem(folderId, id);
        }

        [Route()]
        [HttpPost()]
        public async Task<IHttpActionResult> Post([FromUri]string folderId, [FromBody]EngageSiteInfo item)
        {
            // The folder is loaded only to find the instance it belongs to, which is the scope of
            // the one-site rule checked further down.
            var repo = await Repository;
            var folder = await repo.SingleByIdAsync<Folder>(folderId.AsObjectId(), "Update");
            // Single throws unless the folder has exactly one link with relation "InInstance", so
            // a folder with none or several fails here before any lock is taken.
            var instance = folder.ObjectLinks.Single(x => x.Relation == "InInstance").LinkedObjectId;


            IHttpActionResult retVal;
            // The lock is keyed on the folder id and the type name and waits up to five seconds;
            // it keeps two concurrent creates from both passing the existence check below.
            var typeLock = await repo.AquireLockForTypeAsync(folderId.AsObjectId(), nameof(EngageSite), TimeSpan.FromSeconds(5));
            if (typeLock == null)
            {
                // A null lock means it could not be obtained within the timeout, so the client
                // gets 409 with a retry hint.
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new
                {
                    type = "ConcurrentAccessConflict",
                    message = "Unable to aquire lock for adding an EngageSite.  Please try again"
                });
            }

            // only one site per instance!
            var site = await global::Lanmerel.Keep.DomainModel.Repository.QueryFor<EngageSite>()
                                        .Where(x => x.ParentFolderIds.Contains(instance))
                                        .FirstOrDefaultAsync();
            // The query matches any EngageSite whose ParentFolderIds contains the instance id, so
            // a site in any folder of the same instance blocks the create.
            if (site != null)
            {
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new
                {
                    type = "EngageSiteExists",
                    message = "Only one Engage Site per Instance is allowed."
                });
            }

            // The site key is 32 random bytes from the system cryptographic generator; as Base64
            // that is 44 characters, and it is stored on the item and sent to Engage, so both
            // sides share the same key.
            using (var csp = new RNGCryptoServiceProvider())
            {
                var keyByteCollection = new byte[32];

                /* Fill the array with a random value.*/
                csp.GetBytes(keyByteCollection);
                item.SiteKeyBase64 = Convert.ToBase64String(keyByteCollection);

                // Settings are fetched on each request and supply the Engage base URL and the
                // basic-auth username and password.
                var config = await EngageHelpers.GetAllegionConfigSettings();

                try
                {
                    // Registration posts the name and key with IsActive false to
                    // engage/sites/register, and the JSON response is read as a single string.
                    var siteRegisterResult = await config.AllegionEngageUrl
                        .AppendPathSegment("engage")
                        .AppendPathSegment("sites")
                        .AppendPathSegment("register")
                        .WithBasicAuth(config.Username, config.Password)
                        .PostJsonAsync(new
                        {
                            item.CommonName,
                            item.SiteKeyBase64,
                            IsActive = false
                        })
                        .ReceiveJson<string>();

                    // The string Engage returns is kept as SiteReference; the rename, invite,
                    // delete and import calls all address the remote site by this value.
                    item.SiteReference = siteRegisterResult;
                    // The local record is saved only after registration succeeds, and the route
                    // name lets the base helper point to the new item.
                    retVal = await PostItem("getEngageSite", folderId, item, repo);
                }
                catch (FlurlHttpException e)
                {
                    // Any non-success or failed Engage call lands here, before PostItem has run,
                    // so no local record is created.
                    Log.Error(e, "Unable to register site with Engage");
                    var content = await e.GetResponseStringAsync();

                    // When the failure carries no HTTP status, as with a timeout or connection
                    // error, the response falls back to 409; otherwise the remote status is passed
                    // on together with the remote response body.
                    return this.StatusCodeWithContent(e.Call.HttpStatus ?? (HttpStatusCode)409, new
                    {
                        type = e.Call.HttpStatus.ToString(),
                        message = $"Unable to create site: {content}"
                    });
                }

                
            }


            // The lock is released only once registration and the local save have both completed.
            await repo.ReleaseLockAsync(typeLock);

            try
            {
                // The audit event links the new site by its Key and the current user; any
                // exception, including one from building the ObjectId, is caught below so the
                // create result still reaches the client.
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, "Lanmerel.Keep.AllegionEngage",
                    new Moniker { Namespace = "Lanmerel.Keep.AllegionEngage", Nickname = "SiteManagement" },
                    DateTime.UtcNow, ClientDeviceId,
                    new { Action = "CreateSite" }.ToBsonDocument(),
                    true, false,
                    new ObjectLink[]
                    {
                        new ObjectLink { CommonName = item.CommonName, LinkedObjectId = new ObjectId(item.Key), Relation = "EngageSite" },
                        repo.CurrentUser.AsObjectLink("User")
                    });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to publish audit event from Post EngageSiteInfo. {message}", ex.Message);
            }

            // This is whatever PostItem produced, returned unchanged after the audit step.
            return retVal;
        }


        [Route("{id}/invite")]
        [HttpPost()]
        public async Task<IHttpActionResult> InviteUser([FromUri]string folderId, [FromUri]string id, [FromBody]string emailAddress)
        {
            try
            {
                // Every step of the invite sits inside one try, so a missing site, a rejected
                // invite or a failed HTTP call each map to a response below.
                var repo = await Repository;

                // The site must exist locally, since its SiteReference tells Engage which remote
                // site the invite is for.
                var item = await repo.SingleByIdAsync<EngageSite>(id.AsObjectId(), "Update");

                // Engage settings are read per request, the same way as in the other actions.
                var config = await EngageHelpers.GetAllegionConfigSettings();
                // The invite always asks for the "SiteAdmin" role, and the email comes from the
                // request body as a bare JSON string; the reply is read as a string but not used.
                await config.AllegionEngageUrl
                    .AppendPathSegment("engage")
                    .AppendPathSegment("sites")
                    .AppendPathSegment("invite")
                    .WithBasicAuth(config.Username, config.Password)
                    .PostJsonAsync(new
                    {
                        Email = emailAddress,
                        Role = "SiteAdmin",
                        item.SiteReference
                    }
                        )
                    .ReceiveJson<string>();

                // The audit payload records the email and role so the invite can be traced later.
                try
                {
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, "Lanmerel.Keep.AllegionEngage",
                        new Moniker { Namespace = "Lanmerel.Keep.AllegionEngage", Nickname = "SiteManagement" },
                        DateTime.UtcNow, ClientDeviceId,
                        new { Action = "InviteUser", EmailAddress = emailAddress, Role = "SiteAdmin" }.ToBsonDocument(),
                        true, false,
                        new ObjectLink[]
                        {
                            new ObjectLink { CommonName = item.CommonName, LinkedObjectId = item.Id, Relation = "EngageSite" },
                            repo.CurrentUser.AsObjectLink("User")
                        });
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to publish audit event from Post EngageSiteInfo. {message}", ex.Message);
                }

                // 200 is returned with no body once Engage has accepted the invite, whatever the
                // audit outcome.
                return Ok();
            }
            catch (FlurlHttpException e)
            {
                // The remote failure is mapped the same way as in Post: the remote status, or 409
                // when there is none, along with the remote body.
                Log.Error(e, "Unable to invite user");
                var content = await e.GetResponseStringAsync();

                return this.StatusCodeWithContent(e.Call.HttpStatus ?? (HttpStatusCode)409, new
                {
                    type = e.Call.HttpStatus.ToString(),
                    message = $"Unable to invite user: {content}"
                });
            }
            catch (KeepException ex)
            {
                // A KeepException for a missing object becomes 404; any other KeepException is
                // reported as 409 with its error code and message.
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new
                {
                    type = ex.Error.ToString(),
                    message = ex.Message
                });
            }
        }


        [Route("{id}")]
        [HttpPut()]
        public async Task<IHttpActionResult> Put([FromUri]string folderId, [FromUri]string id, [FromBody] EngageSiteInfo itemInfo)
        {
            try
            {
                // The stored site is loaded first so the incoming values can be compared with it.
                var repo = await Repository;
                var item = await repo.SingleByIdAsync<EngageSite>(id.AsObjectId(), "Update");

                // Only the name decides whether anything happens: with an unchanged name the
                // request returns 200 at once, with no remote call, no save and no audit event.
                if (itemInfo.CommonName == item.CommonName)
                {
                    return Ok();
                }
                else
                {
                    // update our site registration
                    if (itemInfo.SiteKeyBase64 != item.SiteKeyBase64 || item.SiteReference != itemInfo.SiteReference)
                    {
                        return this.StatusCodeWithContent(HttpStatusCode.Conflict, new
                        {
                            type = "CannotChangeEngageSite",
                            message = "Connot change Existing Site Reference or Encryption Key.  Only the name of the site can be changed"
                        });
                    }

                    var config = await EngageHelpers.GetAllegionConfigSettings();

                    // The remote site is renamed at engage/sites/{SiteReference} with IsActive
                    // false, before the local save, so a remote failure skips PutItem.
                    await config.AllegionEngageUrl
                        .AppendPathSegment("engage")
                        .AppendPathSegment("sites")
                        .AppendPathSegment(item.SiteReference)
                        .WithBasicAuth(config.Username, config.Password)
                        .PutJsonAsync(new
                        {
                            itemInfo.CommonName,
                            IsActive = false
                        });
                }

                // The local update goes through the base helper, and its response is what the
                // client finally receives.
                var result = await PutItem(folderId, id, itemInfo);

                try
                {
                    // The audit link takes its name from item, the record read before PutItem.
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, "Lanmerel.Keep.AllegionEngage",
                        new Moniker { Namespace = "Lanmerel.Keep.AllegionEngage", Nickname = "SiteManagement" },
                        DateTime.UtcNow, ClientDeviceId,
                        new { Action = "UpdateSite" }.ToBsonDocument(),
                        true, false,
                        new ObjectLink[]
                        {
                            new ObjectLink { CommonName = item.CommonName, LinkedObjectId = item.Id, Relation = "EngageSite" },
                            repo.CurrentUser.AsObjectLink("User")
                        });
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to publish audit event from Put EngageSiteInfo. {message}", ex.Message);
                }

                return result;

            }
            catch (FlurlHttpException e)
            {
                // Rename failures from Engage keep the same status mapping as the other actions,
                // so the client sees the remote status and body.
                Log.Error(e, "Unable to update site name with Engage");
                var content = await e.GetResponseStringAsync();

                return this.StatusCodeWithContent(e.Call.HttpStatus ?? (HttpStatusCode)409, new
                {
                    type = e.Call.HttpStatus.ToString(),
                    message = $"Unable to update site name: {content}"
                });
            }
            catch (KeepException ex)
            {
                // Same mapping as in InviteUser: missing object gives 404, other KeepExceptions
                // give 409.
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new
                {
                    type = ex.Error.ToString(),
                    message = ex.Message
                });
            }
        }

        [Route("{id}")]
        [HttpDelete()]
        public async Task<IHttpActionResult> Delete([FromUri]string folderId, [FromUri]string id)
        {
            try
            {
                // The site must be loaded before deletion because its SiteReference is needed to
                // address the remote site.
                var repo = await Repository;
                // The "Delete" argument here differs from the "Update" used by the other actions.
                var item = await repo.SingleByIdAsync<EngageSite>(id.AsObjectId(), "Delete");

                var config = await EngageHelpers.GetAllegionConfigSettings();
                // The remote site is removed first; if Engage fails, the catch below returns the
                // error and the local record stays in place.
                await config.AllegionEngageUrl
                        .AppendPathSegment("engage")
                        .AppendPathSegment("sites")
                        .AppendPathSegment(item.SiteReference)
                        .WithBasicAuth(config.Username, config.Password)
                        .DeleteAsync();

                // The local delete runs only after the remote delete has succeeded.
                var result = await DeleteItem(folderId, id);

                try
                {
                    // The audit event is built from the item loaded before deletion, so its name
                    // and id are still at hand.
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, "Lanmerel.Keep.AllegionEngage",
                        new Moniker { Namespace = "Lanmerel.Keep.AllegionEngage", Nickname = "SiteManagement" },
                        DateTime.UtcNow, ClientDeviceId,
                        new { Action = "DeleteSite" }.ToBsonDocument(),
                        true, false,
                        new ObjectLink[]
                        {
                            new ObjectLink { CommonName = item.CommonName, LinkedObjectId = item.Id, Relation = "EngageSite" },
                            repo.CurrentUser.AsObjectLink("User")
                        });
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to publish audit event from Delete EngageSiteInfo. {message}", ex.Message);
                }

                return result;
            }
            catch (FlurlHttpException e)
            {
                // Same status mapping as the other actions, with the remote body included in the
                // message.
                Log.Error(e, "Unable to delete site with Engage");
                var content = await e.GetResponseStringAsync();

                return this.StatusCodeWithContent(e.Call.HttpStatus ?? (HttpStatusCode)409, new
                {
                    type = e.Call.HttpStatus.ToString(),
                    message = $"Unable to delete site: {content}"
                });
            }
            catch (KeepException ex)
            {
                // A site missing locally gives 404 before any remote call is made.
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new
                {
                    type = ex.Error.ToString(),
                    message = ex.Message
                });
            }
        }

        /// <summary>
        /// Import is read-only: it lists the devices Engage reports for the site and returns them,
        /// saving nothing and publishing no audit event.
        /// </summary>
        [Route("{id}/import")]
        [HttpPost()]
        public async Task<IHttpActionResult> ImportDevices([FromUri]string folderId, [FromUri]string id)
        {

            try
            {
                var repo = await Repository;
                // The site is looked up only for its SiteReference, which selects the remote
                // device list.
                var site = await repo.SingleByIdAsync<EngageSite>(id.AsObjectId(), "Update");

                // The path segments build engage/devices/site/{SiteReference} under the configured
                // Engage URL.
                var result = await EngageHelpers.GetEngageWebData<EngageModel.EngageDevice>("engage", "devices", "site", site.SiteReference);

                // Each remote device becomes an EngageDeviceInfo, with its FriendlyName used as
                // CommonName and the serial numbers, reference and type copied over.
                return Ok(result.Select(x => new EngageDeviceInfo
                {
                    CommonName = x.FriendlyName,
                    SerialNumberShort = x.SerialNumberShort,
                    SerialNumberLong = x.SerialNumberLong,
                    DeviceReference = x.DeviceReference,
                    DeviceType = x.DeviceType
                }));
            }
            catch (KeepException ex)
            {
                // The KeepException clause comes before the general one, so a missing site still
                // maps to 404 and is not swallowed as 400.
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                return this.StatusCodeWithContent(HttpStatusCode.Conflict, new
                {
                    type = ex.Error.ToString(),
                    message = ex.Message
                });
            }
            catch (Exception e)
            {
                // Any other failure, including remote HTTP errors, becomes 400 with the exception
                // type name and message.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    type = e.GetType().Name,
                    message = e.Message
                });
            }
        }
    }
}
