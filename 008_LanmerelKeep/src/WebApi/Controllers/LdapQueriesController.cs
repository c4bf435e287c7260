/*
 * Serves create, read, update and delete for LdapQuery objects through BaseCrudController helpers.
 * Two more PUT actions store sync progress for one query: lastSyncTime takes a DateTime body and
 * lastUsnChanged takes a 64-bit number body. Each hands its value to the repository as is and
 * answers 200. A missing query gives 404, and any other KeepException gives 400 carrying the
 * exception message.
 */
namespace Lanmerel.Keep.WebApi.Controllers
{
    using System;
    using System.Threading.Tasks;
    using System.Web.Http;

    using AutoMapper;

    using Lanmerel.Keep.DomainModel;
    using Lanmerel.Keep.WebApi.Model;

    [RoutePrefix("api/f/{folderId}/ldapqueries")]
    public class LdapQueriesController : BaseCrudController<LdapQuery, LdapQueryInfo>
    {
        public LdapQueriesController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService)
        {
        }

        [Route, HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            // Passes the same fixed arguments as the sibling list actions, so this route offers no
            // paging or filtering.
            return await this.GetItems(folderId, true, null, 0, 1000).ConfigureAwait(false);
        }

        [Route("{id}", Name = "getLdapQuery"), HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            return await this.GetItem(folderId, id).ConfigureAwait(false);
        }

        [Route, HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] LdapQueryInfo item)
        {
            // "getLdapQuery" must match the Name on the by-id GET route above.
            return await this.PostItem("getLdapQuery", folderId, item).ConfigureAwait(false);
        }

        [Route("{id}"), HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] LdapQueryInfo item)
        {
            return await this.PutItem(folderId, id, item).ConfigureAwait(false);
        }

        [Route("{id}"), HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            return await this.DeleteItem(folderId, id).ConfigureAwait(false);
        }

        /// <summary>
        /// The body is a bare JSON value bound directly to DateTime, not an object wrapping it. The
        /// value goes to UpdateLdapQueryLastSyncTimeAsync unchanged.
        /// </summary>
        [Route("{id}/lastSyncTime"), HttpPut]
        public async Task<IHttpActionResult> UpdateLdapQueryLastSyncTime(
            [FromUri] string folderId,
            [FromUri] string id,
            [FromBody] DateTime dateTime)
        {
            try
            {
                var repo = await this.Repository.ConfigureAwait(false);
                await repo.UpdateLdapQueryLastSyncTimeAsync(folderId, id, dateTime).ConfigureAwait(false);
                return this.Ok();
            }
            catch (KeepException e)
            {
                // ObjectNotFound becomes 404 and other KeepExceptions become 400 with the message.
                // Exception types other than KeepException are not caught here.
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return this.NotFound();
                }

                return this.BadRequest(e.Message);
            }
        }



        /// <summary>
        /// Stores the last USN-changed value that the agent processed. The body is a bare 64-bit
        /// number, as directory servers count usnChanged.
        /// </summary>
        [Route("{id}/lastUsnChanged"), HttpPut]
        public async Task<IHttpActionResult> UpdateLdapQueryLastUsnChanged(
            [FromUri] string folderId,
            [FromUri] string id,
            [FromBody] long usnChanged)
        {
            try
            {
                var repo = await this.Repository.ConfigureAwait(false);
                // The stored value is whatever number the caller sends; this action does not
                // compare it with the previously stored value.
                await repo.UpdateLdapQueryLastUsnChangedAsync(folderId, id, usnChanged).ConfigureAwait(false);
                return this.Ok();
            }
            catch (KeepException e)
            {
                // Errors map the same way as in the lastSyncTime action: 404 for a missing query,
                // 400 with the message for other KeepExceptions.
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return this.NotFound();
                }

                return this.BadRequest(e.Message);
            }
        }
    }
}
