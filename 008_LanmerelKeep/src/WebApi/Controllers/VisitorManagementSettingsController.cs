/*
 * Exposes create, read, update and delete for visitor management settings within a folder. Every
 * action hands off to the matching BaseCrudController helper and adds no logic of its own.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/visitormanagementsettings")]
    public class VisitorManagementSettingsController : BaseCrudController<VisitorManagementSettings, VisitorManagementSettingsInfo>
    {
        public VisitorManagementSettingsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService)
        {
        }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            return await GetItems(folderId, true);
        }

        /// <summary>
        /// Post gives this route name to PostItem so the created resource's Location can point back
        /// here.
        /// </summary>
        [Route("{id}", Name = "getVisitorManagementSettings")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            return await GetItem(folderId, id);
        }

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] VisitorManagementSettingsInfo item)
        {
            // PostItem receives the route name above, the folder and the incoming info, and does
            // all the storing and response building.
            return await PostItem("getVisitorManagementSettings", folderId, item);
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] VisitorManagementSettingsInfo item)
        {
            return await PutItem(folderId, id, item);
        }

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            return await DeleteItem(folderId, id);
        }
    }
}
