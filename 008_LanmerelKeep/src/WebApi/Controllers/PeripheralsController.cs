/*
 * Serves peripheral listings filtered by type under a folder, and the peripherals reachable from
 * one controller. The reader, input and output actions give the base class's GetItems a predicate
 * on the domain object's runtime type. The controller lookup goes straight to the repository and
 * maps the domain results to PeripheralInfo.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}")]
    public class PeripheralsController : BaseCrudController<Peripheral, PeripheralInfo>
    {
        public PeripheralsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService) : base(factory, mapper, messageService)
        {
        }

        /// <summary>
        /// List all available readers 
        /// </summary>
        [Route("readers"), HttpGet]
        public async Task<IHttpActionResult> GetReaders([FromUri] string folderId)
        {
            // The is test also matches subclasses of DorveviaReader, so derived reader types
            // appear in this list too; the same holds for the inputs and outputs lists below.
            return await GetItems(folderId, false, d => d is DorveviaReader);
        }

        /// <summary>
        /// List all available inputs
        /// </summary>
        [Route("inputs"), HttpGet]
        public async Task<IHttpActionResult> GetInputs([FromUri] string folderId)
        {
            return await GetItems(folderId, false, d => d is DorveviaInput);
        }

        /// <summary>
        /// List all available outputs
        /// </summary>
        [Route("outputs"), HttpGet]
        public async Task<IHttpActionResult> GetOutputs([FromUri] string folderId)
        {
            return await GetItems(folderId, false, d => d is DorveviaOutput);
        }
        
        /// <summary>
        /// List all peripherals connected to the controller via the downstreams
        /// </summary>
        [Route("controllers/{controllerId}/peripherals"), HttpGet]
        public async Task<IHttpActionResult> GetPeripheralsForController([FromUri] string folderId, [FromUri] string controllerId)
        {
            try
            {
                // The inner await resolves the lazily created repository and the outer one runs
                // the query.
                var result = await (await Repository).GetPeripheralsForControllerAsync(folderId, controllerId);
                return Ok(Mapper.Map<IEnumerable<PeripheralInfo>>(result));
            }
            catch (KeepException e)
            {
                // Any KeepException is logged and returned as 400 with its message; this action
                // has no separate 404 case for objects that are not found.
                Serilog.Log.Error(e,
                                  "Unexpected error in PeripheralsController.GetPeripheralsForController  KeepError {error} Message {message}", folderId, e.Error, e.Message);
                return BadRequest(e.Message);
            }
        }
    }
}
