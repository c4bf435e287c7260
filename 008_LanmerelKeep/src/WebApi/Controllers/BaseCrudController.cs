/*
 * Generic CRUD helpers that derived controllers call to read, create, update and delete
 * KeepObject-derived documents, mapping between the stored type T and its transfer type TInfo with
 * AutoMapper. Each helper gets a repository, either the controller's own or, for writes, one
 * passed in. It makes one repository call and turns KeepException and other failures into HTTP
 * results, mostly 400 responses with an Error and Message body. The write helpers then publish an
 * object-modification audit event through EventMessageController, carrying the acting user, the
 * request path and before or after snapshots mapped to TInfo. PostItem and PutItem catch and log
 * audit failures separately, while DeleteItem lets them reach its outer handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{

    /// <summary>
    /// Exposes only protected helpers, so it adds no routed actions of its own; T must be a
    /// KeepObject with a parameterless constructor and TInfo a BaseInfo.
    /// </summary>
    public class BaseCrudController<T, TInfo> : BaseController<T, TInfo>
        where T : KeepObject, new()
        where TInfo : BaseInfo
    {
        public BaseCrudController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService) { }


        /// <summary>
        /// Loads one page of T from the KeepObjects collection inside folderId, and by default its
        /// child folders, optionally narrowed by predicate, and returns 200 with the page mapped to
        /// TInfo. Only KeepException becomes a 400; any other exception propagates to the caller.
        /// </summary>
        protected async Task<IHttpActionResult> GetItems(
            string folderId, 
            bool includeChildFolders = true, 
            Expression<Func<T, bool>> predicate=null, 
            int page = 0, 
            int pageSize =1000)
        {
            try
            {
                // Three awaits run in sequence: the repository task, the folder query that yields
                // a find fluent, and the list fetch. A predicate is turned into a driver
                // FilterDefinition through its implicit conversion from an expression, and a null
                // predicate is passed as null. Paging skips page * pageSize documents, so page 2
                // with pageSize 50 skips 100 and returns items 101 to 150, while page 0 starts at
                // the first document.
                var items = await (await (await this.Repository)
                    .GetInFolderAsync<T>(
                        global::Lanmerel.Keep.DomainModel.Repository.Collections.KeepObjects, 
                        folderId: folderId, 
                        includeChildFolders: includeChildFolders, 
                        predicate: predicate == null ? null : (FilterDefinition<T>)predicate,
                        action: "Read"))
                        .Skip(page * pageSize)
                        .Limit(pageSize)
                        .ToListAsync();
                return Ok(Mapper.Map<IEnumerable<TInfo>>(items));
            }
            catch (KeepException ex)
            {
                Log.Error(ex, "Unexpected error in GetItems<{keepType},{infoType}>({folderId})  KeepError {error} Message {message}", typeof(T).Name, typeof(TInfo).Name, folderId, ex.Error, ex.Message);
                return BadRequest(ex.Message);
            }
        }
        /// <summary>
        /// Reads one object by id with the "Read" action and returns it as TInfo. The repository's
        /// ObjectNotFound error becomes 404, and any other KeepException or other exception becomes
        /// 400.
        /// </summary>
        protected async Task<IHttpActionResult> GetItem(string folderId, string id, Expression<Func<T, bool>> predicate = null)
        {
            try
            {
                // The id conversion runs inside the try, so any exception it throws is handled by
                // the catch blocks below.
                var item = await (await this.Repository)
                    .SingleByIdAsync<T>(id.AsObjectId(), "Read");

                return Ok(Mapper.Map<TInfo>(item));
            }
            catch (KeepException ex)
            {
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();

                Log.Error(ex, "Unexpected error in GetItem<{keepType},{infoType}>({folderId},{id}) KeepError {error} Message {message}", typeof(T).Name, typeof(TInfo).Name, folderId, id, ex.Error, ex.Message);
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unexpected error in GetItem<{keepType},{infoType}>({folderId},{id}) {message}", typeof(T).Name, typeof(TInfo).Name, folderId, id, ex.Message);
                return BadRequest(ex.Message);
            }
        }
        /// <summary>
        /// Creates an item in folderId and answers 201, with a Location built from routeName plus
        /// folderId and the new id. Passing repo lets a caller run the add against a repository
        /// other than the controller's own.
        /// </summary>
        protected async Task<IHttpActionResult> PostItem(
            string routeName, 
            string folderId, 
            TInfo itemInfo, 
            IRepository repo = null,
            string licenseFeature = null,
            Func<long, bool> licenseTest = null,
            params ObjectLink[] additionalLinks)
        {
            try
            {
                if(repo == null) repo = await this.Repository;
                // The license check runs only when both a feature name and a test are supplied.
                // When the repository reports the limit reached, the request ends with 409 and
                // nothing is added.
                if (!string.IsNullOrEmpty(licenseFeature) && licenseTest != null)
                {
                    if (!await repo.VerifyInstanceLicense(folderId, licenseFeature, licenseTest))
                        return this.StatusCodeWithContent(HttpStatusCode.Conflict, new
                        {
                            Error = "LicenseLimitViolation",
                            Message = "Unable to Add " + typeof(T).Name + "  because the license limit is reached"
                        });
                }

                T item = Mapper.Map<T>(itemInfo);

                // additionalLinks are appended after the links produced by mapping, so
                // caller-supplied links are stored alongside them.
                item.ObjectLinks = item.ObjectLinks.Concat(additionalLinks).ToArray();

                // itemInfo is then replaced by the mapping of the stored result, so the audit
                // event's AfterData reflects what the repository returned rather than the request
                // body.
                T result = await repo.AddAsync(item, folderId);
                itemInfo = Mapper.Map<TInfo>(result);

                // send audit event
                try
                {
                    // A publishing failure is only logged in the inner catch; it does not undo the
                    // add or change the 201 response.
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId, new ObjectModEventData
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = item.CommonName,
                        Action = "POST",
                        Key = item.Id.ToString(),
                        Href = Request.RequestUri.AbsolutePath,
                        Types = new[] { item.GetType().Name },
                        User = new ObjectLinkItem
                        {
                            CommonName = repo.CurrentUser.CommonName,
                            LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                            Relation = "User"
                        },
                        AfterData = itemInfo,
                    }.ToBsonDocument(), true, false, item.AsObjectLink(item.GetType().Name), repo.CurrentUser.AsObjectLink("User"));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to publish audit event from PostItem. {message}", ex.Message);
                }


                // The folderId and id route values fill in the named route for the Location
                // header, and the body is a fresh mapping of result.
                return CreatedAtRoute(
                       routeName,
                       new
                       {
                           folderId = folderId,
                           id = result.Id.ToString()
                       },
                       Mapper.Map<TInfo>(result));
            }
            catch (KeepException ex)
            {
                Log.Error(ex, "Unexpected error in PostItem<{keepType}>({folderId},{id}, {@source}) KeepError {error} Message {message}",
                    typeof(T).Name, typeof(TInfo).Name, folderId, itemInfo, ex.Error, ex.Message);

                // KeepException responses carry the domain error code as Error, while the generic
                // branch below uses the exception type name.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    Error = ex.Error.ToString(),
                    Message = ex.Message
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unexpected error in PostItem<{keepType}>({folderId},{id}, {@source}) KeepError {error} Message {message}",
                    typeof(T).Name, typeof(TInfo).Name, folderId, itemInfo, ex.Message);

                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    Error = ex.GetType().Name,
                    Message = ex.Message
                });
            }
        }

        /// <summary>
        /// Replaces an existing object with the values from itemInfo and returns 200 with no body.
        /// Failures become 400 with an Error and Message body.
        /// </summary>
        protected async Task<IHttpActionResult> PutItem(
            string folderId,
            string id,
            TInfo itemInfo, 
            IRepository repo= null,
            params ObjectLink[] additionalLinks
            )
        {
            try
            {
                if (repo == null) repo = await this.Repository;

                // map returned objects to the default Info
                repo.MapTo = (source) => Mapper.Map<BaseInfo>(source);

                // The object is loaded with the "Update" action before any mapping, so an id that
                // does not resolve fails here and nothing is written.
                T existing = await repo.SingleByIdAsync<T>(id.AsObjectId(), "Update");

                // Mapping onto the loaded instance overwrites only the members that the TInfo-to-T
                // map sets; other stored members keep their current values.
                Mapper.Map<TInfo, T>(itemInfo, existing);

                // Item1 and Item2 of the result are used below as the before and after states in
                // the audit event.
                var results = await repo.ReplaceOneAsync(existing, true);


                // send audit event for the object
                try
                {
                    // collect links from the object and add user link
                    var links = new[] { existing.AsObjectLink(existing.GetType().Name), repo.CurrentUser.AsObjectLink("User") }
                        .Union(additionalLinks);
                    // The links sequence is built with Union, which drops entries equal under
                    // ObjectLink's default equality comparer. A publishing failure is only logged
                    // and still leaves the 200 response.
                    await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId, new ObjectModEventData
                    {
                        ClientDeviceId = ClientDeviceId,
                        CommonName = existing.CommonName,
                        Action = "PUT",
                        Key = id,
                        Href = Request.RequestUri.AbsolutePath,
                        Types = new[] { existing.GetType().Name },
                        User = new ObjectLinkItem
                        {
                            CommonName = repo.CurrentUser.CommonName,
                            LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                            Relation = "User"
                        },
                        BeforeData = Mapper.Map<TInfo>(results.Item1),
                        AfterData = Mapper.Map<TInfo>(results.Item2),
                    }.ToBsonDocument(), true, false, links.ToArray());
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to publish audit event from PostItem. {message}", ex.Message);
                }

                return Ok();
            }
            catch (KeepException ex)
            {
                Log.Error(ex, "Unexpected Domain Error in PutItem<{keepType}>({folderId},{id}, {@source}) KeepError {error} Message {message}",
                    typeof(T).Name, typeof(TInfo).Name, folderId, itemInfo, ex.Error, ex.Message);

                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    Error = ex.Error.ToString(),
                    Message = ex.Message
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unexpected Exception in PutItem<{keepType}>({folderId},{id}, {@source}) Message {message}",
                    typeof(T).Name, typeof(TInfo).Name, folderId, itemInfo, ex.Message);

                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    Error = ex.GetType().Name,
                    Message = ex.Message
                });
            }
        }
        /// <summary>
        /// Deletes object id from folderId, publishes a DELETE audit event whose BeforeData is the
        /// removed object's TInfo, and returns 200.
        /// </summary>
        protected async Task<IHttpActionResult> DeleteItem(string folderId, string id, IRepository repo=null, params ObjectLink[] additionalLinks)
        {
            try
            {
                if (repo == null) repo = await this.Repository;

                // map returned objects to the default Info
                repo.MapTo = (source) => Mapper.Map<BaseInfo>(source);

                // get the properties of the object being deleted to show the before data
                T obj = await repo.DeleteObjectAsync<T>(folderId, id);
                // The object is mapped before publishing because info supplies the event Key and
                // serves as the BeforeData snapshot.
                var info = Mapper.Map<TInfo>(obj);

                // send audit event
                var links = new[] { obj.AsObjectLink(obj.GetType().Name), repo.CurrentUser.AsObjectLink("User") }
                    .Union(additionalLinks);
                // Publishing has no try of its own here, so an exception from it is handled by the
                // outer catch blocks just like one from the delete itself.
                await EventMessageController.PublishEventAsync(Mapper, repo, MessageService, folderId, WebApiAppKey, ObjectModMoniker, DateTime.UtcNow, ClientDeviceId, new ObjectModEventData
                {
                    ClientDeviceId = ClientDeviceId,
                    CommonName = obj.CommonName,
                    Action = "DELETE",
                    Href = Request.RequestUri.AbsolutePath,
                    Key = info.Key,
                    Types = new[] { obj.GetType().Name },
                    User = new ObjectLinkItem
                    {
                        CommonName = repo.CurrentUser.CommonName,
                        LinkedObjectKey = repo.CurrentUser.Id.ToString(),
                        Relation = "User"
                    },
                    BeforeData = info
                }.ToBsonDocument(), true, false, links.ToArray());

                return Ok();
            }
            catch (KeepException ex)
            {
                Log.Error(ex, "Unexpected error in DELETE for BaseCrudController ({folderId}) KeepError {error} Message {message} Type:{type}", folderId, ex.Error, ex.Message, "T");

                // This branch reports the exception type name as Error, not the KeepException
                // error code that PostItem and PutItem return.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    Error = ex.GetType().Name,
                    Message = ex.Message
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unexpected Exception in DeleteItem<{keepType}>({folderId},{id}) Message {message}",
                    typeof(T).Name, folderId, id, ex.Message);

                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    Error = ex.GetType().Name,
                    Message = ex.Message
                });
            }
        }
    }
}
