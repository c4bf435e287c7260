/*
 * Provides list, get, create, update and delete for Engage IP gateways in a folder by passing each
 * request to the BaseCrudController helpers, typed on the EngageIpGateway domain class and the
 * EngageIpGatewayInfo transfer class. Two more PUT actions, for status and last ping, call the
 * repository directly. In those two, a KeepException whose Error is ObjectNotFound gives 404 and
 * any other KeepException gives 400 with its message.
 */
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/engageipgateways")]
    public class EngageIpGatewayController : BaseCrudController<EngageIpGateway, EngageIpGatewayInfo>
    {
        public EngageIpGatewayController(IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }

        //GET: api/f/{folderId}/engageipgateways
        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId)
        {
            // Every argument except the folder is fixed here, so callers cannot page or filter
            // this list through this route.
            return await GetItems(folderId, true, null, 0, 1000);
        }

        //GET: api/f/{folderId}/engageipgateways/objectKey
        [Route("{id}", Name = "getEngageIpGateway")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId, [FromUri]string id)
        {
            return await GetItem(folderId, id);
        }

        //POST: api/f/{folderId}/engageipgateways
        [Route]
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri]string folderId, [FromBody]EngageIpGatewayInfo item)
        {
            // The route name passed in is the Name declared on the single-item GET action above.
            return await PostItem("getEngageIpGateway", folderId, item);
        }

        //PUT: api/f/{folderId}/engageipgateways/objectKey
        [Route("{id}")]
        [HttpPut]
        public async Task<IHttpActionResult> Put([FromUri]string folderId, [FromUri]string id, [FromBody]EngageIpGatewayInfo item)
        {
            return await PutItem(folderId, id, item);
        }

        //DELETE: api/f/{folderId}/engageipgateways/objectKey
        [Route("{id}")]
        [HttpDelete]
        public async Task<IHttpActionResult> Delete([FromUri]string folderId, [FromUri]string id)
        {
            return await DeleteItem(folderId, id);
        }

        //PUT: api/f/{folderId}/engageipgateways/{id}/status
        [Route("{id}/status"), HttpPut]
        public async Task<IHttpActionResult> UpdateEngageIpGatewayStatus(
            [FromUri]string folderId,
            [FromUri]string id,
            [FromBody]EngageIpGatewayStatusItem statusItem)
        {
            try
            {
                var repository = await Repository;
                // AutoMapper converts the incoming status item into the domain
                // EngageIpGatewayStatus before the repository stores it.
                await repository.UpdateEngageIpGatewayStatusAsync(
                    folderId,
                    id,
                    Mapper.Map<EngageIpGatewayStatus>(statusItem));

                return Ok();
            }
            catch (KeepException ex)
            {
                // Checking for ObjectNotFound lets an unknown gateway id return 404 instead of the
                // generic 400.
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else
                {
                    return BadRequest(ex.Message);
                }
            }
        }

        //PUT: api/f/{folderId}/engageipgateways/{id}/lastping
        [Route("{id}/lastping"), HttpPut]
        public async Task<IHttpActionResult> UpdateEngageIpGatewayLastPing(
            [FromUri]string folderId,
            [FromUri]string id)
        {
            try
            {
                var repo = await Repository;
                // The request has no body, so the client sends no time value; only the folder and
                // id reach the repository.
                await repo.UpdateEngageIpGatewayLastPing(folderId, id);

                return Ok();
            }
            catch (KeepException ex)
            {
                // As in the status action, a missing gateway gives 404 and any other KeepException
                // gives 400; other exceptions are not caught.
                if (ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    return NotFound();
                }
                else
                {
                    return BadRequest(ex.Message);
                }
            }
        }        
    }
}
