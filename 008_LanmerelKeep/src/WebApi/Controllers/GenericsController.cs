/*
 * Exposes create, read, update, delete and list endpoints for Generic objects inside a folder,
 * handing the work to the inherited BaseCrudController helpers. Post first checks that Values
 * parses as JSON. It then passes the name of the single-item route, "getGeneric", so the created
 * response can point at the new item.
 */
using System.Threading.Tasks;
using System.Web.Http;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using Lanmerel.Keep.DomainModel;
using AutoMapper;
using MongoDB.Driver;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/generics")]
    public class GenericsController : BaseCrudController<Generic, GenericInfo>
    {
        public GenericsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string typeName, [FromUri] int page = 0, [FromUri] int pageSize = 1000, [FromUri] bool includeChildFolders = false)
        {
            // Only items whose TypeName equals the query value are returned. Paging defaults to
            // page 0 with 1000 items, and child folders are included only when requested.
            return await this.GetItems(folderId, includeChildFolders, g => g.TypeName == typeName, page, pageSize);
        }

        [Route("{id}", Name = "getGeneric")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            return await this.GetItem(folderId, id);
        }

        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] GenericInfo item)
        {
            try
            {
                // The parsed result is discarded because the call is only a syntax check. Only a
                // JsonReaderException is turned into a 400 here.
                JsonConvert.DeserializeObject(item.Values);
            }
            catch (JsonReaderException)
            {
                return BadRequest("Values supplied is not a valid JSON string");
            }

            // "getGeneric" must match the Name on the Get-by-id route above, or the helper cannot
            // build the location of the new item.
            return await this.PostItem("getGeneric", folderId, item, null);
        }

        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] GenericInfo item)
        {
            return await this.PutItem(folderId, id, item, null);
        }

        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            return await this.DeleteItem(folderId, id);
        }
    }
}
