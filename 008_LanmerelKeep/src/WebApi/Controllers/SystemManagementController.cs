/*
 * Offers management actions over the repository supplied by RepositoryController: moving an
 * instance and listing shard regions. Each action first awaits the Repository task, then calls one
 * repository method. MoveInstance requires the caller's current instance to be at root level,
 * meaning its InFolderId is null. Errors become HTTP results: for moves, ObjectNotFound gives 404,
 * other KeepException values give 400 and anything else gives 500, while GetRegions handles only
 * KeepException.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using Serilog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/management")]
    public class SystemManagementController : RepositoryController
    {
        public SystemManagementController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService)
        {
        }

        [Route("moveinstance")]
        [HttpPost]
        public async Task<IHttpActionResult> MoveInstance([FromBody]MoveInstanceRequest request)
        {
            try
            {
                var repo = await Repository;

                // A non-null InFolderId means the session's instance sits inside a folder, so only
                // a root-level login may move instances.
                if (repo.CurrentInstance.InFolderId != null)
                {
                    return this.StatusCodeWithContent(HttpStatusCode.Forbidden, new
                    {
                        Error = "NotInRootInstance",
                        Message = "Must be logged into root instance to execute move"
                    });
                }

                // Both keys pass through unchecked here; a null request body throws on member
                // access and is returned as 500.
                await repo.MoveInstanceAsync(request.SourceInstanceKey, request.ToInstanceKey);

                return Ok();
            }
            catch (KeepException ex)
            {
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                Log.Error(ex, "Unexpected exception in MoveFolders");
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    Error = ex.Error.ToString(),
                    Message = ex.Message
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unexpected exception in MoveFolders");
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new
                {
                    Error = ex.GetType().Name,
                    Message = ex.Message
                });
            }
        }

        [Route("regions")]
        [HttpGet]
        public async Task<IHttpActionResult> GetRegions()
        {
            try
            {
                var repo = await Repository;

                var regions = Mapper.Map<IEnumerable<Model.Region>>(await repo.GetShardRegions());

                return Ok(regions);
            }
            catch (KeepException)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    Error = "NoRegionsFound",
                    Message = "Unexpected error in getting list of regions"
                });
            }
        }

    }
}
