using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using Serilog;

namespace Lanmerel.Keep.WebApi.Controllers {
    /// <summary>
    /// Hands on the repository's SAML settings: the service provider's (one for the whole service,
    /// kept by the root instance) and the identity provider's of the caller's instance.
    /// </summary>
    [RoutePrefix("saml/admin")]
    public class SamlAdminController : RepositoryController {
        public SamlAdminController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService)
            : base(factory, mapper, messageService) {
        }

        [Route("spconfig")]
        [HttpGet]
        public async Task<IHttpActionResult> GetSpConfiguration() {
            var repo = await this.Repository;
            // Only the root instance sees the service provider; the client takes 403 as "none".
            if (repo.CurrentInstance.InFolderId != null)
                return new ForbiddenResult(Request);
            var configuration = await repo.GetSamlSpConfigurationAsync();
            if (configuration == null)
                return NotFound();
            return Ok(Mapper.Map<Model.SamlSpConfiguration>(configuration));
        }

        [Route("spconfig")]
        [HttpPost]
        public async Task<IHttpActionResult> PostSpConfiguration([FromBody] Model.SamlSpConfiguration configuration) {
            try {
                var repo = await this.Repository;
                if (repo.CurrentInstance.InFolderId != null)
                    return new ForbiddenResult(Request);
                await repo.SetSamlSpConfigurationAsync(Mapper.Map<DomainModel.SamlSpConfiguration>(configuration));
                return Ok();
            }
            catch (KeepException ex) {
                Log.Error(ex, "{module} Unexpected Keep exception", GetType().Name);
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new ErrorResponse { Error = ex.Error.ToString(), Message = ex.Message });
            }
        }

        [Route("spconfig")]
        [HttpDelete]
        public async Task<IHttpActionResult> DeleteSpConfiguration() {
            var repo = await this.Repository;
            if (repo.CurrentInstance.InFolderId != null)
                return new ForbiddenResult(Request);
            return await repo.RemoveSamlSpConfigurationAsync() ? (IHttpActionResult)Ok() : NotFound();
        }

        /// <summary>
        /// The public key of the service provider's first certificate, as a file.
        /// </summary>
        [Route("spkeys")]
        [HttpGet]
        public async Task<HttpResponseMessage> GetSpPublicKey() {
            var key = await (await this.Repository).GetSamlSpPublicKeyAsync();
            if (key == null)
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(key) };
        }

        [Route("idpconfiguration")]
        [HttpGet]
        public async Task<IHttpActionResult> GetIdPConfiguration() {
            var repo = await this.Repository;
            var configuration = (await repo.GetSamlIdProviderByInstanceConfigurationAsync(repo.CurrentInstance))?.Setting as DomainModel.SamlIdPConfiguration;
            if (configuration == null)
                return NotFound();
            return Ok(Mapper.Map<Model.SamlIdPConfiguration>(configuration));
        }

        [Route("idpconfiguration")]
        [HttpPost]
        public async Task<IHttpActionResult> PostIdPConfiguration([FromBody] Model.SamlIdPConfiguration configuration) {
            try {
                var repo = await this.Repository;
                await repo.SetSamlIdProviderConfigurationAsync(repo.CurrentInstance.Id, Mapper.Map<DomainModel.SamlIdPConfiguration>(configuration));
                return Ok();
            }
            catch (KeepException ex) {
                Log.Error(ex, "{module} Unexpected Keep exception", GetType().Name);
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new ErrorResponse { Error = ex.Error.ToString(), Message = ex.Message });
            }
        }

        [Route("idpconfiguration")]
        [HttpDelete]
        public async Task<IHttpActionResult> DeleteIdPConfiguration() {
            try {
                var repo = await this.Repository;
                // The same right on the instance as setting it (Repository.Users.cs).
                var instance = await repo.SingleByIdAsync<Instance>(repo.CurrentInstance.Id, "Update");
                return await repo.RemoveSamlIdProviderConfigurationAsync(instance) ? (IHttpActionResult)Ok() : NotFound();
            }
            catch (KeepException ex) {
                Log.Error(ex, "{module} Unexpected Keep exception", GetType().Name);
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new ErrorResponse { Error = ex.Error.ToString(), Message = ex.Message });
            }
        }
    }
}
