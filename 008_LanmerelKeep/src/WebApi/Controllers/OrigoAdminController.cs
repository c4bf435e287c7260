using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using JsonConfig;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.Origo;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.Controllers {

    /// <summary>
    /// Provides rest functionality to manage publishing ORIGO events to ORIGO
    /// </summary>
    [RoutePrefix("api/f/{folderId}/origo")]
    public class OrigoAdminController : RepositoryController
    {
        /// <summary>
        /// Does the calls to the external service: getting a token, registering callbacks and
        /// removing them.
        /// </summary>
        private readonly IOrigo _origoMethods;

        /// <summary>
        /// Read once when the controller is built. It is the address handed to Origo for callbacks
        /// when registering.
        /// </summary>
        private readonly string _baseAddress;


        /// <summary>
        /// Initializes a new instance of the <see cref="OrigoAdminController"/> class.
        /// </summary>
        /// <param name="factory">Factory used to produce the IRepository instances used by this controller.</param>
        /// <param name="mapper"><see cref="IMapper"/> used to map between DomainModel and ViewModel types.</param>
        /// <param name="origoMethods"><see cref="IOrigo"/> instance providing communication methods with ORIGO </param>
        public OrigoAdminController(IRepositoryFactory factory, IMapper mapper, ISendMessage messageService, IOrigo origoMethods) : base(factory, mapper, messageService) {
            // Stored as given; it is not checked for null.
            _origoMethods = origoMethods;
            _baseAddress = Config.Global.BaseAddress;
        }

        /// <summary>
        /// Set the configuration for the provided instance.  If successful, the OrigoCustomerConfiguration will be saved,
        /// Origo will be sent notification that the instance is ready to receive events,
        /// and Origo will be configured to send events for this instance to this webapi instance.  </summary>
        /// <param name="folderId">Id of Instance to add the OrigoCustomerConfiguration to</param>
        /// <param name="configuration">OrigoCustomerConfiguration to add to the <see cref="Instance"/></param>
        /// <returns>
        ///     OK if successful, BadRequest if the instance cannot be found,
        ///     Conflict if the <see cref="Instance"/> is a resource instance,
        ///     InternalServerError if there is a problem accessing the repository or saving the configuration.
        /// </returns>
        [Route("configuration")]
        [HttpPost]
        public async Task<IHttpActionResult> PostOrigoConfigurationAsync(string folderId, [FromBody]Origo.OrigoCustomerConfiguration configuration) {
            try {
                IRepository repo = await Repository;
                // The "OrigoAdmin" argument goes to the repository along with the id. A missing
                // instance ends up in the general catch and becomes a 400.
                Instance instance = await repo.SingleByIdAsync<Instance>(folderId.AsObjectId(), "OrigoAdmin");

                //Origo environment variables are not associated with common instance settings so they cannot be overridden
                //We could require some type of resource licensing if we create a way to give resource instances permissions
                if (instance.InstanceScopeId != instance.ResourceInstanceId) {
                    // A resource instance is one whose InstanceScopeId differs from its
                    // ResourceInstanceId. These are refused before the rights and licence checks
                    // run.
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new ErrorResponse {
                        Error = KeepExceptionMessages.ArgumentError.ToString(),
                        Message = "Origo methods are not available for resource instances"
                    });
                }

                // Compared with != true, so a null answer counts as no permission. The right is
                // checked on the instance id, not on the raw folderId.
                if (await repo.VerifyOperationRight(instance.Id.ToString(), false, WebApiAppKey,
                    nameof(Instance), "OrigoAdmin"
                ) != true) {
                    // The missing right is returned as 401, not the 403 used by the operation
                    // rights controller.
                    return this.StatusCodeWithContent(HttpStatusCode.Unauthorized, new ErrorResponse {
                        Error = "MissingPermissions",
                        Message = $"Missing OrigoAdmin permission on instance {instance.CommonName}"
                    });
                }

                // The instance must have an ORIGO licence limit of exactly 1. Any other value,
                // including 0 or 2, is refused.
                const string licenseLimitName = "ORIGO";
                if (!await repo.VerifyInstanceLicense(
                    instance.Id.ToString(),
                    licenseLimitName, currentLimit => currentLimit == 1)) {
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new {
                        error = "LicenseLimitViolation",
                        message = $"Unable to Set {nameof(Origo.OrigoCustomerConfiguration)} because the instance is not licensed for {licenseLimitName}"
                    });
                }

                DomainModel.OrigoCustomerConfiguration domainConfig = Mapper.Map<DomainModel.OrigoCustomerConfiguration>(configuration);
                
                // A token is needed before callbacks can be registered. If getting it fails,
                // failedAccessTokenReason is returned with a 409.
                var (success, accessToken, failedAccessTokenReason) = await _origoMethods.GetAccessTokenAsync(repo, domainConfig, instance.Id);

                if (success) {
                    (bool isSuccess, ErrorResponse errorResponse) = await _origoMethods.RegisterForCallbacksAsync(domainConfig, repo, accessToken, _baseAddress, instance.Id);
                    if (!isSuccess) {
                        // If registering callbacks fails, nothing is saved, so a failed setup
                        // leaves no stored configuration.
                        return this.StatusCodeWithContent(HttpStatusCode.BadRequest, errorResponse);
                    }
                }
                else {
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, failedAccessTokenReason);
                }

                // The configuration is saved only after the token and callback registration both
                // succeed. If this save throws, the callbacks stay registered with Origo.
                await repo.SetOrigoConfigurationAsync(instance.Id, domainConfig);

                return Ok();
            }
            catch (Exception exception) {
                // Like the other handlers, this one returns only the exception message, and it
                // maps every failure to 400.
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new ErrorResponse {
                    Error = exception.GetType().Name,
                    Message = exception.Message
                });
            }
        }



        /// <summary>
        /// Gets the <see cref="OrigoCustomerConfiguration"/> associated with the folderId, if it exists.
        /// </summary>
        /// <param name="folderId"></param>
        /// <returns>
        ///     OK if successful,
        ///     NotFound if there is no <see cref="Configuration"/> at the <paramref name="folderId"/> folder,
        ///     BadRequest if the Configuration's Setting type is not <see cref="OrigoCustomerConfiguration" />
        ///     InternalServerError if there is a problem accessing the repository.
        /// </returns>
        [HttpGet]
        [Route("configuration")]
        public async Task<IHttpActionResult> GetOrigoConfigurationAsync(string folderId) {
            try {
                IRepository repo = await Repository;

                // Read access goes through the same resource-instance, permission and licence
                // gates as setting the configuration.
                Instance instance = await repo.SingleByIdAsync<Instance>(folderId.AsObjectId(), "OrigoAdmin");

                //Origo environment variables are not associated with common instance settings so they cannot be overridden
                //We could require some type of resource licensing if we create a way to give resource instances permissions
                if (instance.InstanceScopeId != instance.ResourceInstanceId) {
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new ErrorResponse {
                        Error = KeepExceptionMessages.ArgumentError.ToString(),
                        Message = "Origo methods are not available for resource instances"
                    });
                }

                if (await repo.VerifyOperationRight(instance.Id.ToString(), false, WebApiAppKey,
                    nameof(Instance), "OrigoAdmin"
                ) != true) {
                    return this.StatusCodeWithContent(HttpStatusCode.Unauthorized, new ErrorResponse {
                        Error = "MissingPermissions",
                        Message = $"Missing OrigoAdmin permission on instance {instance.CommonName}"
                    });
                }

                const string licenseLimitName = "ORIGO";
                if (!await repo.VerifyInstanceLicense(
                    instance.Id.ToString(),
                    licenseLimitName, currentLimit => currentLimit == 1)) {
                    return this.StatusCodeWithContent(HttpStatusCode.Conflict, new {
                        error = "LicenseLimitViolation",
                        message = $"Unable to Get {nameof(Origo.OrigoCustomerConfiguration)} because the instance is not licensed for {licenseLimitName}"
                    });
                }

                DomainModel.Configuration origoConfiguration = await repo.GetOrigoConfigurationAsync(instance.Id);

                // Having no stored configuration is a 404, not an error.
                if (origoConfiguration == null) {
                    return NotFound();
                }

                // The stored Setting is typed loosely. Anything that is not an Origo configuration
                // gets a 400 instead of a wrong mapping.
                if (origoConfiguration.Setting is DomainModel.OrigoCustomerConfiguration settings) {
                    var info = Mapper.Map<Origo.OrigoCustomerConfiguration>(settings);
                    return Ok(info);
                }
                else {
                    return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new ErrorResponse {
                        Error = "BadConfig",
                        Message = $"Unable to cast found configuration at {nameof(DomainModel.OrigoCustomerConfiguration)}"
                    });
                }
            }
            catch (KeepException ke) {
                // A missing instance or object is reported as 404. Every other KeepException
                // becomes a 400.
                if (ke.Error == KeepExceptionMessages.ObjectNotFound) {
                    return NotFound();
                }

                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new ErrorResponse {
                    Error = ke.Error.ToString(),
                    Message = ke.Message
                });
            }
            catch (Exception e) {

                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new ErrorResponse {
                    Error = e.GetType().Name,
                    Message = e.Message
                });
            }
        }


        /// <summary>
        /// Remove the ORIGO event configuration and stop receiving ORIGO events
        /// </summary>
        /// <param name="folderId">Id of Instance to add the OrigoCustomerConfiguration to</param>
        /// <returns>
        ///     OK if successful,
        ///     NotFound if there is no <see cref="Configuration"/> at the <paramref name="folderId"/> folder,
        ///     BadRequest if the Configuration's Setting type is not <see cref="DomainModel.OrigoCustomerConfiguration" />
        ///     InternalServerError if there is a problem accessing the repository or saving the configuration.
        /// </returns>
        [Route("configuration")]
        [HttpDelete]
        public async Task<IHttpActionResult> DeleteOrigoConfigurationAsync(string folderId) {
            try {
                IRepository repo = await Repository;

                Instance instance = await repo.SingleByIdAsync<Instance>(folderId.AsObjectId(), "OrigoAdmin");
                // Deleting skips the resource-instance and licence checks, so it still works after
                // a licence is gone. The right is checked on the raw folderId.
                if (await repo.VerifyOperationRight(folderId, false, WebApiAppKey, nameof(Instance), "OrigoAdmin") != true) {
                    return this.StatusCodeWithContent(HttpStatusCode.Unauthorized, new ErrorResponse {
                        Error = "MissingPermissions",
                        Message = $"Missing OrigoAdmin permission on instance {instance.CommonName}"
                    });
                }

                DomainModel.Configuration configuration = await repo.GetOrigoConfigurationAsync(instance.Id);
                if (configuration == null) {
                    return NotFound();
                }

                if (configuration.Setting is DomainModel.OrigoCustomerConfiguration settings) {
                    // The extra false argument sets this token request apart from the one used
                    // when setting up.
                    var (success, accessToken, failedAccessTokenReason) = await _origoMethods.GetAccessTokenAsync(repo, settings, instance.Id, false);

                    if (success) {
                        (bool unregistered, ErrorResponse failedToUnregister) = await _origoMethods.UnregisterForCallbackAsync(settings, repo, accessToken);

                        if (unregistered) {
                            // The stored configuration is removed only after Origo confirms the
                            // unregister. If that fails, the configuration stays so the delete can
                            // be tried again.
                            await repo.RemoveOrigoConfigurationAsync(instance.Id);
                            return Ok();
                        }
                        else {
                            return this.StatusCodeWithContent(HttpStatusCode.BadRequest, failedToUnregister);
                        }
                    }
                    else {
                        // If no token can be obtained, nothing is unregistered or removed.
                        return this.StatusCodeWithContent(HttpStatusCode.Conflict, failedAccessTokenReason);
                    }
                }
                else {
                    return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new ErrorResponse {
                        Error = "BadConfig",
                        Message = $"Unable to cast found configuration at {nameof(DomainModel.OrigoCustomerConfiguration)}"
                    });
                }
            }
            catch (KeepException keepException) {
                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new ErrorResponse {
                    Error = keepException.Error.ToString(),
                    Message = keepException.Message
                });
            }
            catch (Exception exception) {

                return this.StatusCodeWithContent(HttpStatusCode.BadRequest, new ErrorResponse {
                    Error = exception.GetType().Name,
                    Message = exception.Message
                });
            }

        }
    }
}
