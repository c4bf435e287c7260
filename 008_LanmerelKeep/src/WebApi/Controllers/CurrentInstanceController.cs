/*
 * Serves the instance the inherited repository is scoped to, looks up an instance by fully
 * qualified domain name, and resolves a namespace and nickname moniker to a stored object. Each
 * action awaits the inherited Repository, maps the domain object to a WebApi info type with
 * AutoMapper, and turns KeepException codes into HTTP results. Get and GetByfqdn share the bare
 * "api" route, so Web API chooses between them by whether an fqdn query value is present.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api")]
    public class CurrentInstanceController : BaseController<Instance, InstanceInfo>
    {
        public CurrentInstanceController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get()
        {
            try
            {
                var repo = await Repository;
                var instanceInfo = Mapper.Map<InstanceInfo>(repo.CurrentInstance);
                // The link puts the instance Id where the folder-scoped routes expect {folderId};
                // for example, Id abc gives "/api/f/abc".
                instanceInfo.Href = $"/api/f/{repo.CurrentInstance.Id}";
                return Ok(instanceInfo);
            }
            catch (KeepException x)
            {
                // Every KeepException is logged here, including the missing-instance case, before
                // its code is checked.
                Serilog.Log.Error(x, "Unexpected KeepException getting current instance for {fqdn}. Keep Error {error}. {message}", Request.RequestUri.Host ,x.Error, x.Message);

                // Only InstanceDoesNotExist becomes 404; any other Keep error code is returned as
                // 500.
                if (x.Error == KeepExceptionMessages.InstanceDoesNotExist)
                    return NotFound();
                return InternalServerError(x);
            }
        }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> GetByfqdn([FromUri] string fqdn)
        {
            // Both sides are lowered before comparing, so "Site.Example" matches "site.example".
            // There is no try/catch, so an exception from the lookup propagates to the Web API
            // pipeline.
            Instance instance = await(await Repository).SingleByPredicateAsync<Instance>(x => x.FullyQualifiedDomainName.ToLower() == fqdn.ToLower(), "Read");
            return Ok(Mapper.Map<InstanceInfo>(instance));
        }

        [Route("monikers")]
        [HttpGet]
        public async Task<IHttpActionResult> GetByMoniker([FromUri] string @namespace, string nickname)
        {
            try
            {
                KeepObject keepObject = await (await Repository).GetByMonikerAsync<KeepObject>(@namespace, nickname);
                var item = Mapper.Map<BaseInfo>(keepObject);
                return Ok(item);
            }
            catch (KeepException x)
            {
                // A missing object gives 404 without logging. Other Keep errors are logged and
                // returned as 500.
                if (x.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();
                Serilog.Log.Error(x, "Unexpected error in GetByMoniker KeepError:{keepError}", x.Error);
                return InternalServerError(x);
            }
            catch (Exception x)
            {
                Serilog.Log.Error(x, "Unexpected error in GetByMoniker.  Message:{message}", x.Message);
                return InternalServerError(x);
            }

        }
    }
}
