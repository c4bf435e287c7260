/*
 * Serves create, read, update and delete for LdapAgent objects through BaseCrudController helpers,
 * plus a ping action. The route name getLdapAgent ties POST's created response to the by-id GET.
 * The ping action writes through the repository and maps ObjectNotFound to 404 and any other
 * KeepException to 400 carrying the exception message.
 */
namespace Lanmerel.Keep.WebApi.Controllers
{
    using System;
    using System.Threading.Tasks;
    using System.Web.Http;

    using AutoMapper;

    using Lanmerel.Keep.DomainModel;
    using Lanmerel.Keep.WebApi.Model;

    [RoutePrefix("api/f/{folderId}/ldapagents")]
    public class LdapAgentsController : BaseCrudController<LdapAgent, LdapAgentInfo>
    {
        public LdapAgentsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService)
        {
        }

        [Route, HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            // Passes the same fixed arguments as the other list actions, so the only input is
            // folderId.
            return await this.GetItems(folderId, true, null, 0, 1000).ConfigureAwait(false);
        }

        [Route("{id}", Name = "getLdapAgent"), HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            return await this.GetItem(folderId, id).ConfigureAwait(false);
        }

        [Route, HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] LdapAgentInfo item)
        {
            return await this.PostItem("getLdapAgent", folderId, item).ConfigureAwait(false);
        }

        [Route("{id}"), HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] LdapAgentInfo item)
        {
            return await this.PutItem(folderId, id, item).ConfigureAwait(false);
        }

        [Route("{id}"), HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            return await this.DeleteItem(folderId, id).ConfigureAwait(false);
        }

        /// <summary>
        /// Records a ping for the agent through UpdateLdapAgentPingAsync. Nothing is read from the
        /// body, so an empty PUT to {id}/ping is enough.
        /// </summary>
        [Route("{id}/ping"), HttpPut]
        public async Task<IHttpActionResult> UpdateLdapQueryLastUsnChanged(
            [FromUri] string folderId,
            [FromUri] string id)
        {
            try
            {
                var repo = await this.Repository.ConfigureAwait(false);
                await repo.UpdateLdapAgentPingAsync(folderId, id).ConfigureAwait(false);
                return this.Ok();
            }
            catch (KeepException e)
            {
                // A missing agent gives 404. Any other KeepException gives 400 with its message,
                // and exception types other than KeepException are not caught here.
                if (e.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return this.NotFound();
                }

                return this.BadRequest(e.Message);
            }
        }
    }
}
