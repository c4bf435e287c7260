/*
 * Serves create, read, update and delete for KoneCabinAccess objects in a folder, each action a
 * thin pass-through to a BaseCrudController helper. The list action always passes the same fixed
 * arguments, so callers cannot page or filter through this route. POST hands the helper the route
 * name of the by-id GET so that the created response can point at the new item.
 */
namespace Lanmerel.Keep.WebApi.Controllers
{
    using System.Threading.Tasks;
    using System.Web.Http;

    using AutoMapper;

    using Lanmerel.Keep.DomainModel;
    using Lanmerel.Keep.WebApi.Model;

    [RoutePrefix("api/f/{folderId}/konecabinaccess")]
    public class KoneCabinAccessController : BaseCrudController<KoneCabinAccess, KoneCabinAccessInfo>
    {
        public KoneCabinAccessController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) 
            : base(factory, mapper, messageService)
        {
        }

        [Route, HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId)
        {
            return await this.GetItems(folderId, true, null, 0, 1000).ConfigureAwait(false);
        }

        /// <summary>
        /// This route name must match the string that Post passes to PostItem; otherwise the
        /// created response cannot be routed.
        /// </summary>
        [Route("{id}", Name = "getKoneCabinAccess"), HttpGet]
        public async Task<IHttpActionResult> Get([FromUri] string folderId, [FromUri] string id)
        {
            return await this.GetItem(folderId, id).ConfigureAwait(false);
        }

        [Route, HttpPost]
        public async Task<IHttpActionResult> Post([FromUri] string folderId, [FromBody] KoneCabinAccessInfo item)
        {
            // The first argument is the route name "getKoneCabinAccess", which identifies the
            // by-id GET above.
            return await this.PostItem("getKoneCabinAccess", folderId, item).ConfigureAwait(false);
        }

        [Route("{id}"), HttpPut]
        public async Task<IHttpActionResult> Put([FromUri] string folderId, [FromUri] string id, [FromBody] KoneCabinAccessInfo item)
        {
            return await this.PutItem(folderId, id, item).ConfigureAwait(false);
        }

        [Route("{id}"), HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri] string folderId, [FromUri] string id)
        {
            return await this.DeleteItem(folderId, id).ConfigureAwait(false);
        }
    }
}
