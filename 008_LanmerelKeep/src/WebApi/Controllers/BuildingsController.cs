/*
 * Exposes create, read, update and delete HTTP endpoints for Building records inside a folder.
 * Each action passes its route values and body straight to a BaseCrudController helper, which maps
 * between Building and BuildingInfo, so routing is the only logic added here.
 */
using System.Web.Http;
using Lanmerel.Keep.AwsClient;
using Lanmerel.Keep.DomainModel;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using AutoMapper;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/buildings")]
    public class BuildingsController : BaseCrudController<Building, BuildingInfo>
    {
        public BuildingsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService)
        {
        }

        #region GET methods

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            // The list reads no filter or paging values from the request; these fixed arguments
            // apply to every call.
            return await GetItems(folderId, true, null, 0, 1000);
        }

        [Route("{id}", Name = "getBuilding")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            return await GetItem(folderId, id);
        }

        #endregion GET methods

        #region POST methods

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] BuildingInfo item)
        {
            // getBuilding is the Name of the single-item GET route above. The two strings must
            // stay identical for the base helper to resolve that route.
            return await PostItem("getBuilding", folderId, item);
        }

        #endregion POST methods

        #region PUT methods

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] BuildingInfo item)
        {
            return await PutItem(folderId, id, item);
        }
        #endregion PUT methods

        #region DELETE methods

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri]string id)
        {
            return await DeleteItem(folderId, id);
        }
        #endregion DELETE methods
    }
}
