/*
 * Provides the folder-scoped group endpoints: listing, fetching, creating, updating, deleting, and
 * listing the users in a group. Single-item fetch and the write actions use the inherited
 * BaseCrudController helpers. The list and membership actions call the repository directly and map
 * the results to info types. Post names the "getGroup" route so the created response can point at
 * the new group.
 */
using Lanmerel.Keep.WebApi.Model;
using System.Threading.Tasks;
using System.Web.Http;
using Lanmerel.Keep.DomainModel;
using System.Linq;
using MongoDB.Driver;
using AutoMapper;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/groups")]

    public class GroupsController : BaseCrudController<Group, GroupInfo>
    {
        public GroupsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            try
            {
                IRepository repo = await Repository;
                // The outer await yields the folder query over the KeepObjects collection;
                // ToListAsync then materialises it. Only groups directly in this folder are
                // returned, because child folders are excluded.
                var groups = await (await repo.GetInFolderAsync<Group>(DomainModel.Repository.Collections.KeepObjects, folderId, includeChildFolders: false)).ToListAsync();
                return Ok(Mapper.Map<System.Collections.Generic.IEnumerable<GroupInfo>>(groups));
            }
            catch(KeepException x)
            {
                // Keep errors are logged and returned as 400. Other exceptions are not caught here
                // and propagate to the Web API pipeline.
                Serilog.Log.Error(x, "Unexpected error in GroupsController.Get ({folderId}) KeepError {error} Message {message}", folderId, x.Error, x.Message);
                return BadRequest(x.Message);
            }
        }

        [Route("{id}", Name = "getGroup")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            return await this.GetItem(folderId, id);
        }

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] GroupInfo item)
        {
            // "getGroup" must match the Name on the Get-by-id route so the helper can build the
            // new item's location.
            return await this.PostItem("getGroup", folderId, item, null);
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] GroupInfo itemInfo)
        {
            return await PutItem(folderId, id, itemInfo, null);
        }

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            return await this.DeleteItem(folderId, id);
        }

        [Route("{id}/users")]
        [HttpGet]
        public async Task<IHttpActionResult> GetUsersInGroup([FromUri] string folderId, [FromUri] string id)
        {
            try
            {
                IRepository repo = await Repository;
                // The repository resolves the group's members from the folder id and the group id
                // together.
                var users = await repo.GetUsersInGroupAsync(folderId, id);
                // Model.UserInfo is qualified, so the WebApi.Model type is the mapping target.
                return Ok(Mapper.Map<System.Collections.Generic.IEnumerable<Model.UserInfo>>(users));
            }
            catch (KeepException x)
            {
                // Any Keep error, including a missing group, is logged and returned as 400 here;
                // other exceptions propagate.
                Serilog.Log.Error(x, "Unexpected error in GetUsersInGroupAsync  KeepError {error} Message {message}", x.Error, x.Message);
                return BadRequest(x.Message);
            }
        }
    }
}
