/*
 * Returns the static HgEventTrigger.Items list mapped to HgEventTriggerItem at GET
 * api/sysinfo/hgeventtriggers. The action runs synchronously and never touches the inherited
 * repository.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using System.Collections.Generic;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/sysinfo")]
    public class HgEventTriggersController : RepositoryController
    {
        public HgEventTriggersController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }


        [Route("hgeventtriggers")]
        [HttpGet]
        public IHttpActionResult Get()
        {
            return Ok(Mapper.Map<IEnumerable<HgEventTriggerItem>>(HgEventTrigger.Items));
        }
    }
}
