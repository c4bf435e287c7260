/*
 * Exposes list, single-item, create, update and delete endpoints for floorplans under a folder,
 * each forwarding its route values to the inherited CRUD helpers.
 */
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;


namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/floorplans")]
    public class FloorplansController : BaseCrudController<Floorplan, FloorplanInfo> 
    {
        public FloorplansController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(
            factory, mapper, messageService)
        {
        }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            // Unlike event types, floorplans have a folder-wide listing, delegated to the base
            // list helper.
            return await GetItems(folderId);
        }

        /// <summary>
        /// Post passes this route name to PostItem, so the two names must stay in step.
        /// </summary>
        [Route("{id}", Name = "getFloorplan")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId,
            [FromUri] string id)
        {
            return await GetItem(folderId, id, null);
        }


        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] FloorplanInfo item)
        {
            return await PostItem("getFloorplan", folderId, item);
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] FloorplanInfo item)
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
