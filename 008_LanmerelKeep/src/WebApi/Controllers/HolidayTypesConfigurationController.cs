/*
 * Reads and replaces a folder's holiday type configuration, using AutoMapper to map between the
 * web model and the domain model, which share the simple name HolidayTypesConfiguration. The
 * folder id string is converted with AsObjectId before each repository call. Writes are accepted
 * only when exactly eight type names are supplied, and any failure during the write is logged and
 * returned as 400.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using Serilog;
using System.Net;

namespace Lanmerel.Keep.WebApi.Controllers {
    [RoutePrefix("api/f/{folderId}/holidaytypesconfiguration")]
    public class HolidayTypesConfigurationController : RepositoryController {
        public HolidayTypesConfigurationController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) {
        }

        [Route]
        [HttpGet]
        public async Task<IHttpActionResult> Get(string folderId) {
            // This is not wrapped in a try, so any exception from AsObjectId or the repository
            // leaves Get unhandled instead of becoming an ErrorResponse.
            var repo = await this.Repository;
            var htc = await repo.GetHolidayTypesConfigurationAsync(folderId.AsObjectId());
            return Ok(Mapper.Map<Model.HolidayTypesConfiguration>(htc));
        }

        [Route]
        [HttpPut]
        public async Task<IHttpActionResult> Put(string folderId, [FromBody] Model.HolidayTypesConfiguration holidayTypesConfiguration) {
            // The null-conditional chain makes a null body or null TypeNames yield null, which is
            // not equal to 8. Both therefore fall into the 400 branch, along with arrays of the
            // wrong length, such as seven names.
            if (holidayTypesConfiguration?.TypeNames?.Length != 8) {  // Cheap validation
                return this.StatusCodeWithContent(
                    HttpStatusCode.BadRequest,
                    new ErrorResponse {
                        Error = "ArgumentException",
                        Message = "Configuration value must not be null, and must contain exactly 8 Holiday Type names"
                    });
            }

            try {
                var repo = await this.Repository;

                // The fully qualified name selects the domain type, because
                // Model.HolidayTypesConfiguration is the web type with the same simple name.
                var configDomain = Mapper.Map<Lanmerel.Keep.DomainModel.HolidayTypesConfiguration>(holidayTypesConfiguration);

                await repo.SetHolidayTypesConfigurationAsync(folderId.AsObjectId(), configDomain);

                return Ok();
            }
            catch (KeepException ex) {
                // Keep errors are reported with the KeepException's Error value as the error text,
                // while the general branch below uses the exception's type name.
                Log.Error(ex, "{module} Unexpected Keep exception", GetType().Name);
                return this.StatusCodeWithContent(
                    HttpStatusCode.BadRequest,
                    new ErrorResponse {
                        Error = ex.Error.ToString(), Message = ex.Message
                    });
            }
            catch (Exception ex) {
                Log.Error(ex, "{module} Unexpected general exception in put method", GetType().Name);
                return this.StatusCodeWithContent(
                    HttpStatusCode.BadRequest,
                    new ErrorResponse {
                        Error = ex.GetType().Name, Message = ex.Message
                    });
            }
        }
    }
}
