/*
 * Exposes create, read, update and delete endpoints for custom event destinations inside a folder.
 * Each action delegates to the generic BaseCrudController, which is typed on the
 * CustomEventDestination domain object and its CustomEventDestinationInfo model. The folder id
 * comes from the route prefix and is passed to every helper. No action adds logic of its own, so
 * validation, mapping, storage and error responses come from the base class.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using Flurl.Http;
using Serilog;
#pragma warning disable CA1062

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/customeventdestinations")]
    public class CustomEventDestinationController : BaseCrudController<CustomEventDestination, CustomEventDestinationInfo>
    {

        public CustomEventDestinationController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService)
        {
        }

        [Route("")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId)
        {
            return await GetItems(folderId, true);
        }


        [Route("{id}", Name="getCustomEventDestination")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId, [FromUri]string id)
        {
            return await GetItem(folderId, id);
        }


        [Route("")]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri]string folderId, [FromBody]CustomEventDestinationInfo item)
        {
            // The route name passed here matches the Name on the single-item Get route, so both
            // strings have to change together.
            return await PostItem("getCustomEventDestination", folderId, item);
        }


        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri]string folderId, [FromUri]string id, [FromBody]CustomEventDestinationInfo item)
        {
            return await PutItem(folderId, id, item);
        }


        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri]string folderId, [FromUri]string id)
        {
            return await DeleteItem(folderId, id);
        }
    }
}
