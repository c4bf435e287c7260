/*
 * Returns the firmware specifications for one Engage device type by calling
 * EngageHelpers.GetEngageWebData with the fixed arguments "engage" and "firmware" and the device
 * type from the route.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Helpers;
using System;
using System.Threading.Tasks;
using System.Web.Http;

namespace Lanmerel.Keep.WebApi.Controllers
{
    [RoutePrefix("api/f/{folderId}/engagefirmwarespec")]
    public class EngageFirmwareSpecsController : RepositoryController
    {
        public EngageFirmwareSpecsController(DomainModel.IRepositoryFactory factory, AutoMapper.IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) { }

        //GET api/f/{folderId}/engagefirmwarespec/{devicetype}
        [Route("{deviceType}"), HttpGet]
        public async Task<IHttpActionResult> GetFirmwareSpecs([FromUri]string folderId, [FromUri]string deviceType)
        {
            try
            {
                var specs = await EngageHelpers.GetEngageWebData<EngageFirmwareSpec>("engage", "firmware", deviceType);
                return Ok(specs);
            }
            catch (Exception ex)
            {
                // Any failure becomes a 400 whose body pairs the exception's type name with its
                // message, so callers can tell kinds of failure apart.
                return this.StatusCodeWithContent(System.Net.HttpStatusCode.BadRequest, (errorType: ex.GetType().Name, message: ex.Message));
            }
        }
    }
}
