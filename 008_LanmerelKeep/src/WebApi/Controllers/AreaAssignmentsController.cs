/*
 * Exposes list, get, create, update and delete for area assignments in a folder, each action
 * delegating straight to the generic helpers of BaseCrudController.
 */
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/areaassignments")]
    public class AreaAssignmentsController : BaseCrudController<AreaAssignment, AreaAssignmentInfo>
    {
        public AreaAssignmentsController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }

        [Route]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            return await GetItems(folderId);
        }

        /// <summary>
        /// PostItem refers to this route by the name "getAreaAssignment" when it builds the
        /// location of a newly created item.
        /// </summary>
        [Route("{id}", Name = "getAreaAssignment")]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            return await GetItem(folderId, id, null);
        }

        /// <summary>
        /// The route name passed to PostItem must match the Name on the single-item Get above.
        /// </summary>
        [Route]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] AreaAssignmentInfo item)
        {
            return await PostItem("getAreaAssignment", folderId, item);
        }

        [Route("{id}")]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] AreaAssignmentInfo item)
        {
            return await PutItem(folderId, id, item);
        }

        [Route("{id}")]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            // As in the single-item Get, null goes as the third argument to the base helper.
            return await DeleteItem(folderId, id, null);
        }
    }
}
