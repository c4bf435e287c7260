/*
 * Web API endpoints that return lightweight BaseInfo views of KeepObject documents of any concrete
 * type, looked up in batches by ids or by moniker namespace and nicknames, plus a single note
 * attached to an object. Each action awaits the controller's repository, checks its input, makes
 * one repository query and maps the result with AutoMapper. KeepException is turned into an Error
 * and Message body.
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
using MongoDB.Bson.Serialization;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// Works on the base KeepObject type rather than a generic T, so a single batch can mix
    /// document types, all mapped to BaseInfo.
    /// </summary>
    public class BaseInfoController : RepositoryController
    {  
        public BaseInfoController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService) { }
        /// <summary>
        /// Batch processing for getting BaseInfo objects by ids
        /// </summary>
        /// <param name="keys">ids in the form of a string array</param>
        [Route("api/baseinfo")]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromBody] string[] keys)
        {
            try
            {
                // The repository is resolved before the key check. A null or empty array gets a
                // 400 shaped like the other errors, and only KeepException is caught, so other
                // failures propagate.
                var repo = await this.Repository;
                // since this is an array of ids
                if(keys ==null || keys.Length == 0)
                    return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                    {
                        Error = "ArgumentNullException",
                        Message = "Query by Ids failed. No keys supplied"
                    });


                // Each found object is mapped to BaseInfo, whatever its concrete type.
                var result = await repo.GetSetByIdsAsync<KeepObject>(keys);

                return Ok(Mapper.Map<IEnumerable<BaseInfo>>(result));
            }
            catch (KeepException ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    Error = ex.Error.ToString(),
                    Message = ex.Message
                });
            }
        }
        /// <summary>
        /// Batch processing for getting BaseInfo objects by monikers
        /// </summary>
        /// <param name="namespace">namespace of the monikers</param>
        /// <param name="nicknames">moniker nicknames in the form of a string array</param>
        [Route("api/baseinfo")]
        [HttpPost]
        public async Task<IHttpActionResult> QueryByMoniker(string @namespace, [FromBody] string[] nicknames)
        {
            try
            {
                var repo = await this.Repository;
                // A null or empty nicknames array gets the same 400 shape; the namespace argument
                // is passed through without a check.
                if(nicknames==null || nicknames.Length ==0)
                    return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                    {
                        Error = "ArgumentNullException",
                        Message = "Query by Monikers failed. No monikers supplied"
                    });


                var result = await repo.GetSetByMonikersAsync<KeepObject>(@namespace, nicknames);

                return Ok(Mapper.Map<IEnumerable<BaseInfo>>(result));
            }
            catch (KeepException ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    Error = ex.Error.ToString(),
                    Message = ex.Message
                });
            }
        }
        /// <summary>
        /// Return a note info for the given keepobject
        /// </summary>
        /// <param name="key">key of the note</param>
        /// <param name="id">id of the object holding the note</param>
        [Route("api/baseinfo/{id}/notes/{key}", Name = "getNote")]
        [HttpGet]
        public async Task<IHttpActionResult> GetNote([FromUri]string key, [FromUri] string id)
        {
            try
            {
                var repo = await this.Repository;
                var currentInstance = repo.CurrentInstance.Id;
                // The id matches only when the object is the current instance itself or lists that
                // instance in ParentFolderIds, so an object outside the current instance does not
                // match.
                var obj = await repo.SingleByPredicateAsync<KeepObject>(o =>
                    o.Id == id.AsObjectId() && (o.Id == currentInstance || o.ParentFolderIds.Contains(currentInstance)), "Read");

                // SingleOrDefault yields null when no note has the key, which gives 404. If two
                // notes share the key it throws InvalidOperationException, which the last catch
                // turns into 500.
                var note = obj.Notes.SingleOrDefault(x => x.Key == key.AsObjectId());
                if (note == null)
                    return NotFound();

                return Ok(Mapper.Map<NoteInfo>(note));
            }
            catch (KeepException ex)
            {
                // ObjectNotFound maps to 404 and every other KeepException to 400, while
                // non-domain exceptions below map to 500.
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();

                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new
                {
                    Error = ex.Error.ToString(),
                    Message = ex.Message
                });
            }
            catch (Exception ex)
            {
                return this.StatusCodeWithContent(HttpStatusCode.InternalServerError, new
                {
                    Error = ex.GetType().Name,
                    Message = ex.Message
                });
            }
        }
    }
}
