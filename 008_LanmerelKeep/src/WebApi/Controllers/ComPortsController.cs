/*
 * Exposes two read-only endpoints that return communication port definitions as arrays of
 * CommunicationPortDefinitionItem. One asks the repository for the downstream ports of a stored
 * controller in a folder. The other builds a fresh, default-constructed controller info object
 * from a type name, maps it to a domain controller and asks that controller for its port
 * definitions, so no stored data is read. Both endpoints turn exceptions into a 400 response that
 * carries the exception message.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    public class ComPortsController: RepositoryController
    {
        public ComPortsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService):base(factory, mapper, messageService)
        {
        }

        [Route("api/f/{folderId}/controllers/{id}/comports")]
        [HttpGet]
        public async Task<IHttpActionResult> Get([FromUri]string folderId, [FromUri]string id)
        {
            // GET api/f/{folderId}/controllers/{id}/comports
            try
            {
            // Repository is itself awaited before the port query runs, because both the repository
            // and the query are asynchronous.
            var portDefinition = await (await Repository).GetDownstreamPortsForControllerById(folderId, id);
            return Ok(Mapper.Map<Model.CommunicationPortDefinitionItem[]>(portDefinition));
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Unexpected error in ComPortsController.Get {message}", ex.Message); 
                return BadRequest(ex.Message);
            }   
        }

        [Route("api/comports/{typeName}")]
        [HttpGet]
        public IHttpActionResult Get([FromUri]string typeName)
        {
            // GET api/comports/{typeName}
            try
            {
            
            // The lookup searches only the assembly that holds BaseInfo and needs the
            // namespace-qualified name. A short class name alone yields null and falls through to
            // the 'not found' response.
            var type = typeof(Lanmerel.Keep.WebApi.Model.BaseInfo).Assembly.GetType(typeName);

            if(type != null)
            {
                // Only DorveviaControllerInfo types are accepted; any other type name, even a valid
                // one, is rejected.
                if(typeof(Lanmerel.Keep.WebApi.Model.DorveviaControllerInfo).IsAssignableFrom(type))
                {
                    // CreateInstance needs a public parameterless constructor and a concrete type.
                    // If either is missing, the exception lands in the catch below and its type
                    // name is returned in the 400 body.
                    var typeArgument = Activator.CreateInstance(type) as Lanmerel.Keep.WebApi.Model.DorveviaControllerInfo;

                    var controller = Mapper.Map<DomainModel.DorveviaController>(typeArgument);

                    return Ok(Mapper.Map<Model.CommunicationPortDefinitionItem[]>(controller.GetCommunicationPortDefinitions()));
                }
                else
                {
                    return BadRequest($"type {typeName} is not a DorveviaControllerInfo");
                }

            }

            return BadRequest($"type {typeName} not found");
            }
            catch(Exception ex)
            {
                return BadRequest($"Unable to find type {typeName} {ex.GetType().Name} {ex.Message}");
            }    
        }

    }
}
