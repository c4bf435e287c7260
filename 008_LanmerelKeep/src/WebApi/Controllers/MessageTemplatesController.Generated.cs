/*
 * Exposes folder-scoped list, read, create, update and delete endpoints for message templates
 * under api/f/{folderId}/messagetemplates. Each action only forwards its route values and body to
 * a BaseCrudController helper, passing null for the remaining arguments. The constructor hands the
 * repository factory, mapper and message service to that base. MessageTemplateInfo is the body
 * type and MessageTemplate the domain type given to the base.
 */
namespace Lanmerel.Keep.WebApi.Controllers
{
    using DomainModel;
    using WebApi.Model;
    using System;
    using System.Threading.Tasks;
    using System.Web.Http;


    [RoutePrefix("api/f/{folderId}/messagetemplates")]
    public class MessageTemplatesController : BaseCrudController<MessageTemplate, MessageTemplateInfo>
    {
        public MessageTemplatesController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService){ }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            // The list reads no query options from the request; it always passes true, null, 0 and
            // 1000.
            return await GetItems(folderId, true, null, 0, 1000);
        }

        /// <summary>
        /// Post refers to this route by the name getMessageTemplate.
        /// </summary>
        [Route("{id}", Name = "getMessageTemplate")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            return await GetItem(folderId, id, null);
        }

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] MessageTemplateInfo item)
        {
            // The first argument must match the route Name on the single-item Get.
            return await PostItem("getMessageTemplate", folderId, item, null, null, null);
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] MessageTemplateInfo item)
        {
            return await PutItem(folderId, id, item ,null);
        }

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            return await DeleteItem(folderId, id, null);
        }


    }
}
