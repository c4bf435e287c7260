/*
 * Exposes the area authorities of a folder as a REST resource, and every action forwards its route
 * values and body to the shared CRUD helpers of BaseCrudController without adding logic of its
 * own. The list action asks for page 0 with a page size of 1000. The POST action passes the name
 * of the single-item GET route, from which the created item's location is built.
 */
using System.Threading.Tasks;
using System.Web.Http;

using AutoMapper;

using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/areaauthorities")]
    public class AreaAuthoritiesController : BaseCrudController<DomainModel.AreaAuthority, AreaAuthorityInfo>
    {
        public AreaAuthoritiesController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService)
        {
        }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
            => await GetItems(folderId, true, null, 0, 1000);

        /// <summary>
        /// The route name "getAreaAuthority" is the same string that Post passes to PostItem, so
        /// renaming one without the other breaks the link returned after a create.
        /// </summary>
        [Route("{id}", Name = "getAreaAuthority")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
            => await GetItem(folderId, id);

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] AreaAuthorityInfo item)
            => await PostItem("getAreaAuthority", folderId, item);

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] AreaAuthorityInfo item)
            => await PutItem(folderId, id, item);

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
            => await DeleteItem(folderId, id);
    }
}
