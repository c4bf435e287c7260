/*
 * Lists, reads and creates Instance objects inside a folder. Creating one takes a per-folder lock
 * on the "Instance" type and checks the parent folder's instance type. For enterprise parents it
 * also checks the SharedInstance license count, then validates the region code and stores the
 * instance. A shared instance is then rescoped; any other instance gets a default InstanceSettings
 * object linked back to it. A POST audit event follows. License and input problems answer 409
 * Conflict with a Code/Detail body, and unexpected failures answer 500.
 */
namespace Lanmerel.Keep.WebApi.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using System.Web.Http;

    using AutoMapper;

    using Lanmerel.Keep.DomainModel;
    using Lanmerel.Keep.WebApi.Model;

    using MongoDB.Bson;
    using MongoDB.Driver;

    using Serilog;

    [RoutePrefix("api/f/{folderId}/instances")]
    public class InstancesController : BaseController<Instance, InstanceInfo>
    {
        public InstancesController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService)
        {
        }


        [Route, HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            try
            {
                // Reads the folder's Instance objects from the KeepObjects collection under the
                // "Read" action; the four boolean flags are passed through to the repository
                // unchanged.
                var results = await (await this.Repository)
                                     .GetInFolderAsync<Instance>(
                                         DomainModel.Repository.Collections.KeepObjects,
                                         folderId,
                                         false,
                                         false,
                                         true,
                                         false,
                                         action: "Read")
                                     .ConfigureAwait(false);

                // Drains the whole cursor into memory before mapping, so the response size grows
                // with the number of instances in the folder.
                var resultsCursor = await results.ToListAsync().ConfigureAwait(false);

                return this.Ok(this.Mapper.Map<IEnumerable<InstanceInfo>>(resultsCursor));
            }
            catch (Exception e)
            {
                // Any failure, of any exception type, is logged and answered with 500.
                Log.Error(e, "Unexpected error {message}", e.Message);
                return this.InternalServerError(e);
            }
        }

        /// <summary>
        /// This action has no verb attribute; Web API treats it as GET because its name starts with
        /// "Get". The id must parse as an ObjectId, and exceptions are not caught here, so they
        /// reach Web API's default handling.
        /// </summary>
        [Route("{id}", Name = "get_instance")]
        public async Task<IHttpActionResult> GetById([FromUri] string folderId, [FromUri] string id)
        {
            var repo = await this.Repository.ConfigureAwait(false);
            var match = await repo.SingleByIdAsync<Instance>(id.AsObjectId(), "Read").ConfigureAwait(false);
            return this.Ok(this.Mapper.Map<InstanceInfo>(match));
        }

        /// <summary>
        /// isSharedInstance comes from the query string. regionCode defaults to 0, which skips the
        /// region check below and is stored as 0.
        /// </summary>
        [Route, HttpPost]
        public async Task<IHttpActionResult> Post(
            [FromUri] string folderId,
            [FromBody] InstanceInfo source,
            [FromUri] bool isSharedInstance,
            [FromUri] int regionCode = 0)
        {
            // Declared outside the try so that the finally block can release the lock.
            IRepository repo = null;
            ObjectLock objectLock = null;
            try
            {
                repo = await this.Repository;
                // A null result means no lock was obtained. That is answered as 409, because the
                // license limit cannot be verified without the lock.
                objectLock = await repo.AquireLockForTypeAsync(
                                 folderId.AsObjectId(),
                                 "Instance",
                                 TimeSpan.FromSeconds(5),
                                 3,
                                 TimeSpan.FromSeconds(1));

                if (objectLock == null)
                {
                    var errorContent = new
                                           {
                                               Code =
                                               "LicenseLimitViolation",
                                               Detail =
                                               $"Unable to Add {typeof(Instance).Name} because the license limit cannot be verified"
                                           };

                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, errorContent);
                }

                try
                {
                    repo = await this.Repository;

                    // The shard regions are loaded here but used only by the region-code check
                    // further down.
                    var regions = await repo.GetShardRegions();

                    var instanceType = await repo.GetInstanceTypeAsync(folderId).ConfigureAwait(false);
                    Log.Debug("Instance type is {instanceType}", instanceType);

                    // A StandardInstance parent is always rejected. A DemoInstance or
                    // EnterpriseInstance parent is rejected unless isSharedInstance is true, and
                    // any other type string passes. For example, an EnterpriseInstance parent with
                    // isSharedInstance false gives 409 InstanceTypeLicenseViolation.
                    if (instanceType == "StandardInstance"
                        || ((instanceType == "DemoInstance" || instanceType == "EnterpriseInstance") && !isSharedInstance))
                    {
                        var errorContent = new
                        {
                            Code =
                                                   "InstanceTypeLicenseViolation",
                            Detail =
                                                   $"Unable to create instance because the parent instance type is not licenced for this operation"
                        };

                        return this.StatusCodeWithContent(HttpStatusCode.Conflict, errorContent);
                    }

                    // Only enterprise parents are counted against the license, so a demo parent
                    // creating a shared instance skips this check.
                    if (instanceType == "EnterpriseInstance")
                    {
                        var instanceCount = await repo.GetObjectCountByInstanceScopeAsync(folderId, "Instance");

                        Log.Debug("Instance Count is {count}", instanceCount);

                        // The predicate receives the SharedInstance limit. With 4 instances
                        // already in scope, creation needs a limit of at least 5.
                        if (
                            !await repo.VerifyInstanceLicense(folderId, "SharedInstance", (currentLimit) => currentLimit >= instanceCount + 1).ConfigureAwait(false))
                        {
                                    var errorContent = new
                                                           {
                                                               Code =
                                                               "LicenseLimitViolation",
                                                               Detail =
                                                               $"Unable to Add {typeof(Instance).Name}  because the license limit is reached"
                                                           };

                                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, errorContent);
                        }
                    }

                    var instance = this.Mapper.Map<Instance>(source);

                    // A nonzero code must equal the Code of some shard region. For example,
                    // regionCode 7 with no region coded 7 gives 409 BadRegion.
                    if (regionCode != 0 && !regions.Any(x => x.Code == regionCode))
                    {
                        var errorContent = new
                        {
                            Code = "BadRegion",
                            Detail = $"Region {regionCode} is not a valid region code"
                        };

                        return this.StatusCodeWithContent(HttpStatusCode.Conflict, errorContent);
                    }

                    instance._r = regionCode;

                    // The folder is read under "Update" and the parent under "Read". The folder's
                    // ResourceInstanceId identifies the parent instance whose opt-in governs
                    // shared instances.
                    var folder = await repo.SingleByIdAsync<Folder>(folderId.AsObjectId(), "Update").ConfigureAwait(false);

                    var parentInstance = await repo.SingleByIdAsync<Instance>(folder.ResourceInstanceId, "Read").ConfigureAwait(false);

                    // Ensure that Holiday2 location values allowed on shared instance as long as parent has opted in
                    if (!isSharedInstance || (isSharedInstance && parentInstance.Holiday2OptIn))
                    {
                        // A shared instance whose parent has not opted in keeps whatever
                        // Holiday2OptIn value the mapped body carried.
                        instance.Holiday2OptIn = true;
                    }

                    // Stores the instance scoped to the folder. A duplicate name surfaces as a
                    // KeepException, which is handled further down.
                    var item = await repo.AddAsync(instance, folderId).ConfigureAwait(false);

                    if (isSharedInstance)
                    {
                        // Shared instances are rescoped and get no settings object of their own.
                        await repo.RescopeAsync(item, folderId);
                    }
                    else
                    {
                        // A non-shared instance gets default settings that copy its tags. The
                        // settings are stored under the new instance's id as scope and then linked
                        // from the instance under the relation "InstanceSettings".
                        var settings = InstanceSettings.CreateDefault();
                        settings.Tags = item.Tags;

                        settings = await repo.AddAsync(settings, item.Id.ToString()).ConfigureAwait(false);

                        await
                            repo.AddLinkedObjectAsync<Instance, InstanceSettings>(
                                item.Id.ToString(),
                                item.Id.ToString(),
                                "InstanceSettings",
                                settings.Id.ToString(),
                                true).ConfigureAwait(false);
                    }

                    // Publishing failures are only logged, because the instance and its settings
                    // are already stored at this point.
                    try
                    {
                        await EventMessageController.PublishEventAsync(
                            this.Mapper,
                            repo,
                            this.MessageService,
                            folderId,
                            WebApiAppKey,
                            this.ObjectModMoniker,
                            DateTime.UtcNow,
                            this.ClientDeviceId,
                            new
                                ObjectModEventData
                                    {
                                        ClientDeviceId = this.ClientDeviceId,
                                        CommonName = item.CommonName,
                                        Action = "POST",
                                        Key = item.Id.ToString(),
                                        Href = this.Request.RequestUri.AbsolutePath,
                                        Types =
                                            new[]
                                                {
                                                    item.GetType().Name
                                                },
                                        User =
                                            new ObjectLinkItem
                                                {
                                                    CommonName = repo.CurrentUser.CommonName,
                                                    LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                                                    Relation = "User"
                                                },
                                        AfterData =
                                            this.Mapper.Map<InstanceInfo>(item)
                                    }.ToBsonDocument(),
                            true,
                            false,
                            item.AsObjectLink(item.GetType().Name),
                            repo.CurrentUser.AsObjectLink("User")).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Failed to publish audit event from PostItem. {message}", e.Message);
                    }

                    // Answers 201 with the mapped instance and builds the location from a named
                    // route with folderId and the new id.
                    return this.CreatedAtRoute(
                        "get_Instance",
                        new
                            {
                                folderId,
                                id = item.Id.ToString()
                            },
                        this.Mapper.Map<InstanceInfo>(item));
                }
                catch (KeepException z)
                {
                    // A duplicate name becomes 409 and names the FullyQualifiedDomainName from the
                    // request body. Other KeepExceptions return 500 without being logged.
                    if (z.Error == KeepExceptionMessages.CannotInsertDuplicateName)
                    {
                        var errorContent = new
                                               {
                                                   Code = KeepExceptionMessages.CannotInsertDuplicateName.ToString(),
                                                   Detail =
                                                       $"Fully Qualified Domain Name {source.FullyQualifiedDomainName} already exists"
                                               };

                        return this.StatusCodeWithContent(HttpStatusCode.Conflict, errorContent);
                    }

                    return this.InternalServerError(z);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Not sure what happened in Post to InstancesController @{source}", source);
                    return this.InternalServerError(e);
                }
            }
            finally
            {
                // Once acquired, the lock is released on every exit from the inner try, including
                // the 409 returns and the caught exceptions. When acquisition returned null there
                // is nothing to release.
                if (objectLock != null)
                    await repo.ReleaseLockAsync(objectLock);
            }
        }

        // Methods ignored:  PUT, PATCH, DELETE
    }
}
