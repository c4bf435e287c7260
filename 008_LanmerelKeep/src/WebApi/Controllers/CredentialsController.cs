/*
 * Returns one stored credential by id, mapped to the BaseInfo model, reading it through the
 * repository with the "Read" argument. A KeepException carrying ObjectNotFound becomes 404; every
 * other failure is logged and returned as 400 with its message.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers
{
    public class CredentialsController: RepositoryController
    {
        public CredentialsController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService):base(factory, mapper, messageService)
        {
        }

        [Route("api/credentials/{id}")]
        public async Task<IHttpActionResult> Get([FromUri]string id)
        {
            try
            {
                var credential = await((await Repository).SingleByIdAsync<Credential>(id.AsObjectId(), "Read"));

                return Ok(Mapper.Map<Model.BaseInfo>(credential));

            }
            catch(KeepException ke)
            {
                // Only this error code maps to 404. Other KeepException codes are logged as
                // unexpected and answered with 400.
                if(ke.Error == KeepExceptionMessages.ObjectNotFound)
                    return NotFound();

                Log.Error(ke, "Unexpected KeepException in CredentialsController.Get {error}, {message}", ke.Error, ke.Message); 
                return BadRequest(ke.Message);
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Unexpected Exception in CredentialsController.Get  {message}", ex.Message); 
                return BadRequest(ex.Message);
            }   
        }
    }
}
