/*
 * Serves operation rights for a folder under api/f/{folderId}/operationrights, plus a batch
 * permission check. Reads, updates and deletes go through the base CRUD helpers. Creation first
 * checks the caller's own Create right, then resolves the application by API key and the
 * credential by key. It passes the body to the base post helper along with links to both and any
 * AppliesTo links taken from the body. The verify endpoint asks the repository about each
 * requested right in turn and returns each request paired with a granted flag.
 */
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
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/operationrights")]
    public class OperationRightsController :
        BaseCrudController<OperationRight, OperationRightInfo>
    {
        public OperationRightsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) 
            : base(factory, mapper, messageService)
        {
        }
        /// <summary>
        /// Lists the folder's operation rights through the base GetItems helper.
        /// </summary>
        [Route, HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            return await GetItems(folderId);
        }

        /// <summary>
        /// Gets an item based on information provided in <paramref name="id"/>.
        /// </summary>
        /// <param name="folderId">Id of the folders as an actural object</param>
        /// <param name="id">ID of the item as a string so it can be anything</param>
        /// <returns></returns>
        [Route("{id}", Name = "getOperationRight"), HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id) =>
            await GetItem(folderId, id);

        /// <summary>
        /// appCode and credentialKey come from the query string, not the body.
        /// </summary>
        [Route, HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromUri] string appCode, [FromUri] string credentialKey,
            [FromBody] OperationRightInfo item)
        {
            try
            {
                // Any result other than true from the Create check is refused with 403, and
                // nothing is looked up or stored.
                IRepository repo = await Repository;
                //Verify is the user can to this
                if (await repo.VerifyOperationRight(folderId, false, WebApiAppKey, nameof(OperationRight), "Create") != true)
                    return this.StatusCodeWithContent(HttpStatusCode.Forbidden,
                        new {error = "NotPermitted", message = @"User does not have permission", KeepSystem = nameof(OperationRight), Right = "Create"});
                // The folder is loaded so the app lookup below uses the id of the stored folder.
                Folder folder = await repo.OpenGetByIdAsync<Folder>(folderId.AsObjectId());
                // The apps come from GetAppsForFolderAsync. They are sorted by lineage depth,
                // deepest first, and only then filtered by ApiKey. For example, if matching apps
                // have 1 and 3 parent folder ids, the one with 3 is chosen.
                IEnumerable<App> apps = await repo.GetAppsForFolderAsync(folder.Id.ToString());
                //Assumption: We want the closest application to the folder in the lineage
                App app = apps.OrderByDescending(a => a.ParentFolderIds.Length).Where(x => x.ApiKey == appCode).FirstOrDefault();
                // No app with the given ApiKey gives 404, naming the key.
                if (app == null)
                {
                    return this.StatusCodeWithContent(HttpStatusCode.NotFound,
                        new {error = "NotFound", message = $"Unable to find Application by ApiKey {appCode}"});
                }
                // A credentialKey equal to the empty ObjectId's string form gives a synthetic
                // "Everyone" credential link without a repository read. Any other key loads that
                // Credential and links to it.
                ObjectLink credential = credentialKey == ObjectId.Empty.ToString()
                    ? new ObjectLink {CommonName = "Everyone", LinkedObjectId = ObjectId.Empty, Relation = "Credential"}
                    : (await repo.OpenGetByIdAsync<Credential>(credentialKey.AsObjectId()))
                    .AsObjectLink("Credential");

                //any additional object links from the info + the folder and credential objects
                IEnumerable<ObjectLink> objectLinks = (item.ObjectLinks.Where(x => x.Relation == "AppliesTo")
                        .Select(x => new ObjectLink { CommonName = x.CommonName, Relation = x.Relation, LinkedObjectId = ObjectId.Parse(x.LinkedObjectKey) }))
                    .Concat(new[] { app.AsObjectLink("Application"), credential });

                // Only body links with Relation "AppliesTo" are kept, their keys parsed with
                // ObjectId.Parse. The Application and Credential links are appended to them, and
                // PostItem stores the item and answers with the "getOperationRight" route.
                return
                    await PostItem("getOperationRight", folderId, item, repo, additionalLinks: objectLinks.ToArray());
            }
            catch (KeepException ke)
            {
                // Keep errors become 400 with the error name as a string.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new {error = ke.Error.ToString(), message = ke.Message});
            }
            catch (Exception exception)
            {
                // Any other exception, such as a malformed key rejected by ObjectId.Parse, also
                // becomes 400, with the exception type name as the error.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new {error = exception.GetType().Name, message = exception.Message});
            }
        }

        [Route("{id}"), HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id,
            [FromBody] OperationRightInfo item) =>
            await PutItem(folderId, id, item);

        [Route("{id}"), HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId,
            [FromUri] string id) =>
            await DeleteItem(folderId, id);

        /// <summary>
        /// Batch check: each entry names an app key, system, action, optional AppliesTo key and
        /// whether child folders count.
        /// </summary>
        [Route("verify"), HttpPost]
        public async Task<IHttpActionResult> VerifyRights([FromUri] string folderId, [FromBody] VerifyRightsRequest[] operationRightRequests)
        {
            try
            {
                IRepository repo = await Repository;
                List<VerifytRightsResponse> result = new List<VerifytRightsResponse>();
                // Checks run one after another, so response order matches request order, and an
                // empty array gives an empty 200 list. A null array throws on iteration and ends
                // in the 500 branch.
                foreach (VerifyRightsRequest request in operationRightRequests)
                {
                    // Each response echoes its request and stores the repository's answer as
                    // Granted.
                    result.Add(new VerifytRightsResponse
                    {
                        Request = request,
                        Granted =  await repo.VerifyOperationRight(folderId,request.IncludeChildren,request.AppKey,request.System,request.Action,request.AppliesToKey)
                    });
                }

                return Ok(result);
            }
            catch (KeepException ke)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new {error = ke.Error, message = ke.Message});
            }
            catch (Exception exception)
            {
                // This is the only handler in the file that logs, and it answers 500 rather than
                // 400.
                Log.Error(exception, "Failed in VerifyRights");
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError,
                    new {error = exception.GetType().Name, message = exception.Message});
            }
        }
    }
}
