/*
 * Exposes single-item read, create, update and delete for event types scoped to a folder. Each
 * action passes its folder and id straight to the inherited CRUD helpers, so response shapes and
 * status codes come from the base controller.
 */
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.Controllers
{
    /// <summary>
    /// No list-all GET is declared under this prefix; event types are listed per app by
    /// EventTypesForAppController.
    /// </summary>
    [RoutePrefix("api/f/{folderId}/eventtypes")]
    public class EventTypesController : BaseCrudController<EventType, EventTypeInfo> 
    {
        public EventTypesController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(
            factory, mapper, messageService)
        {
        }

        /// <summary>
        /// This route name is used by Post below and by EventTypesForAppController's Post for their
        /// created responses, so renaming it affects both.
        /// </summary>
        [Route("{id}", Name = "getEventType")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId,
            [FromUri] string id)
        {
            return await GetItem(folderId, id, null);
        }


        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] EventTypeInfo item)
        {
            return await PostItem("getEventType", folderId, item);
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] EventTypeInfo itemInfo)
        {
            return await PutItem(folderId, id, itemInfo);
        }
        
        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            return await DeleteItem(folderId, id);
        }

    }
}
